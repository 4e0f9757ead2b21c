/// <summary>
/// File transfer response class. Translates the response of the File Transfer service in .NET
/// </summary>
public class FileTransferResponse
{
	/// <summary>
	/// The upload response state (Same mapped in the ENUMs).
	/// </summary>
	public int status {get; set;}

	/// <summary>
	/// The upload response. (Some constant MSG stored in a database)
	/// </summary>
	public string response {get; set;}

	/// <summary>
	/// The token to access this resource in the future if sucess.
	/// </summary>
	public string token {get; set;}
}
