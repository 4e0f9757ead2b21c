/// <summary>
/// How FileUploader sends a file; the values line up with UploadComponent.TransferProtocol.
/// </summary>
public enum FileTransferProtocol
{
	HTTP = 1,
	RESUMABLE = 2
}
