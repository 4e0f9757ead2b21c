/// <summary>
/// Parameters to be sent to the attachment call.
/// </summary>
public class UploadCallParameters
{
	/// <summary>
	/// Server url to do the upload.
	/// </summary>
	public string uploadServerURL;

	/// <summary>
	/// Bucket name of the S3 Bucket.
	/// </summary>
	public string uploadBucket;

	/// <summary>
	/// File name.
	/// </summary>
	public string filename;

	/// <summary>
	/// The name of the folder which the file going to be uploaded.
	/// </summary>
	public string folderName;

	/// <summary>
	/// The exclusion date of the uploaded object.
	/// </summary>
	public string date;

	/// <summary>
	/// 0 to pictures
	/// 1 to videos
	/// </summary>
	public int fileTypeToUpload;

	/// <summary>
	/// The type of the transfer protocol to be used. HTTP/RESUMABLE.
	/// Resumable upload currently is in BETA.
	/// </summary>
	public int transferProtocol;

	/// <summary>
	/// Set if should or not override previously uploaded file with the same name.
	/// If set to false, counters are added to the name.
	/// </summary>
	public bool allowOverride;
}
