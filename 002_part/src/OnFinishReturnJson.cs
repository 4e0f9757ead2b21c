using UnityEngine;

/// <summary>
/// On finish and return JSON.
/// </summary>
public class OnFinishReturnJson
{
	/// <summary>
	/// Gets or sets the file identifier.
	/// </summary>
	/// <value>The file identifier.</value>
	public string fileId { get; set; }

	/// <summary>
	/// Gets or sets the file token.
	/// </summary>
	/// <value>The file token.</value>
	public string fileToken { get; set; }

	/// <summary>
	/// Gets or sets the name of the file.
	/// </summary>
	/// <value>The name of the file.</value>
	public string nameFile { get; set; }

	/// <summary>
	/// Gets or sets the status upload message.
	/// </summary>
	/// <value>The status upload message.</value>
	public string statusUploadMsg { get; set; }

	/// <summary>
	/// Gets or sets the sucess ret.
	/// </summary>
	/// <value>The sucess ret.</value>
	public int sucessRet { get; set; }
}
