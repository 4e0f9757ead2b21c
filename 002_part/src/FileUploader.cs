using System;
using System.IO;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

/// <summary>
/// File uploader class.
/// </summary>
public class FileUploader : MonoBehaviour
{
	/// <summary>
	/// The file dialog to be open after and start call.
	/// </summary>
	public FileDialog fd;

	/// <summary>
	/// The path of the file to be uploaded.
	/// </summary>
	private string _path = string.Empty;

	/// <summary>
	/// The bytes of the file to be uploaded.
	/// </summary>
	private byte[] _bytes;

	/// <summary>
	/// Some ID to reference this object in future interaction with backends.
	/// </summary>
	private int _id;

	/// <summary>
	/// Callback when the operation succeeds.
	/// </summary>
	private ReturnWhenDone doneCallback;

	/// <summary>
	/// Callback with the progress on percentage.
	/// </summary>
	private ReturnWhenDone progressCallback;

	/// <summary>
	/// Parameters of the Call.
	/// </summary>
	public UploadCallParameters parameters;

	private string uploadTypeKey = "uploadType";
	private string filenameKey = "filename";
	private string contentTypeKey = "contentType";
	private string overwriteKey = "overwrite";
	private string bucketKey = "bucket";
	private string expirationDateKey = "expirationDate";
	private string folderKey = "folder";
	private string imageUrlKey = "imageUrl";
	private string delegateUrlKey = "url";
	private string tokenKey = "token";
	private string jsonObjectKey = "jsonObject";
	private string headerKey = "header";
	/// <summary>
	/// Holds the server URL; the upload itself is posted to parameters.uploadServerURL.
	/// </summary>
	private string serverUrl = "http://demo.filetransfer.example:8090/filetransfer/getToken";

	/// <summary>
	/// Prefab path for file dialogs.
	/// </summary>
	private static readonly string FileDialogPrefabPath = "DialogWindows/FileDialog";

	/// <summary>
	/// Gets or sets the bytes.
	/// </summary>
	/// <value>The bytes.</value>
	public byte[] bytes
	{
		get
		{
			return _bytes;
		}
		set
		{
			_bytes = value;
		}
	}

	/// <summary>
	/// Gets or sets the identifier.
	/// </summary>
	/// <value>The identifier.</value>
	public int id
	{
		get
		{
			return _id;
		}
		set
		{
			_id = value;
		}
	}

	/// <summary>
	/// Gets or sets the path.
	/// </summary>
	/// <value>The path.</value>
	public string path
	{
		get
		{
			return _path;
		}
		set
		{
			_path = value;
		}
	}


	/// <summary>
	/// Reads the file found in the specified path and creates a byte array.
	/// </summary>
	private void ReadAndUpload ()
	{
		bytes = File.ReadAllBytes (path);
		// An empty file is not uploaded; it is reported as a failure.
		if (bytes.Length > 0)
			UploadFile ();
		else {
			OnFinishReturnJson r = new OnFinishReturnJson ();
			r.fileId = id.ToString ();
			r.sucessRet = (int)ReturnSuccess.FAILED;
			r.statusUploadMsg = "Empty file";
			doneCallback (JsonConvert.SerializeObject (r));
			Destroy (gameObject);
		}
	}
		
	/// <summary>
	/// Converts the file into http form and sends.
	/// </summary>
	private void UploadFile ()
	{        
		// Create a post form
		HTTPRequest post = new HTTPRequest (new Uri (parameters.uploadServerURL), HTTPMethods.Post, onUploadRequestFinished);        
		// Multipart/Form usage
		post.FormUsage = BestHTTP.Forms.HTTPFormUsage.Multipart;
		// Disable cookies, cache and cache control
		post.IsCookiesEnabled = false;        
		post.DisableCache = true;
	
		post.OnUploadProgress = onUploadProgress;
	
		post.AddField (uploadTypeKey, (parameters.transferProtocol).ToString ());
		// Check if filename is null and then use file path.
		if (string.IsNullOrEmpty (parameters.filename))
			parameters.filename = Path.GetFileNameWithoutExtension (path);
		
		post.AddField (filenameKey, parameters.filename);
		if (!string.IsNullOrEmpty (path))
			post.AddField (contentTypeKey, Path.GetExtension (path).TrimStart ('.'));
		post.AddField (overwriteKey, parameters.allowOverride.ToString ());
		post.AddField (bucketKey, parameters.uploadBucket);
		post.AddField (expirationDateKey, parameters.date);
		post.AddField (folderKey, parameters.folderName);
		post.AddField (imageUrlKey, string.Empty);

		switch(parameters.transferProtocol){
			case (int)FileTransferProtocol.HTTP:
				// The bytes are always sent with a jpeg file name and MIME type, whatever the real
				// file type.
				post.AddBinaryData ("upload", bytes, "imageName.jpg", "image/jpeg");
				break;

			case (int)FileTransferProtocol.RESUMABLE: 

				break;
		}
		// Send to S3
		post.Send ();
	}

	/// <summary>
	/// Callback to call file reader.
	/// </summary>
	/// <param name="filePath">File path.</param>
	public void OnSelectFile (string filePath)
	{
		path = filePath;
		ReadAndUpload ();
	}

	/// <summary>
	/// Call when user cancels the select file dialog.
	/// </summary>
	public void OnCancel ()
	{
		OnFinishReturnJson r = new OnFinishReturnJson ();
		r.fileId = id.ToString ();
		r.fileToken = string.Empty;
		r.nameFile = string.Empty;
		r.statusUploadMsg = "User Canceled";
		r.sucessRet = (int)ReturnSuccess.USER_CANCELLED;

		doneCallback (JsonConvert.SerializeObject (r));

		Destroy (gameObject);
	}

	/// <summary>
	/// Callback when the web requests finishes with a response from server.
	/// </summary>
	/// <param name="request">Request.</param>
	/// <param name="response">Response.</param>
	void onUploadRequestFinished (HTTPRequest request, HTTPResponse response)
	{
		OnFinishReturnJson r = new OnFinishReturnJson();
		r.fileId = id.ToString ();
		// Starts as a failure result; only a 200 response with JSON that parses replaces these
		// values.
		r.fileToken = null;
		r.sucessRet = (int)ReturnSuccess.FAILED;
		r.nameFile = parameters.filename;
		// Clear is called before the response is read, while response is still used below.
		request.Clear ();

		if (response != null) {
			if (response.StatusCode == 200) {
				UnifyDebugger.Log ("HTTP Status Code: " + response.StatusCode + ", Sucess");
				try {
					FileTransferResponse user = JsonConvert.DeserializeObject <FileTransferResponse> (response.DataAsText);
					r.fileToken = user.token;
					// The status is copied from the server unchanged, so it uses the server's
					// numbering.
					r.sucessRet = user.status;
					r.statusUploadMsg = user.response;
				} catch (Exception e) {
					UnifyDebugger.LogError ("Error: " + e + ".Failed to parse upload response. Please check the UploadPluginInterface. (Web build)");
					r.statusUploadMsg = "Response parsing fail";
				}
			} else if (response.StatusCode == 400) {
				UnifyDebugger.Log ("HTTP Status Code: " + response.StatusCode + ", Failed request");
				r.statusUploadMsg = "Request failed";
			} else if (response.StatusCode == 500) {
				UnifyDebugger.Log ("HTTP Status Code: " + response.StatusCode + ", Failed server");
				r.statusUploadMsg = "Server error";
			} else {
				UnifyDebugger.Log ("HTTP Status Code: " + response.StatusCode + ", Unknown");
				r.statusUploadMsg = "Unknown error";
			}
		} else {
			UnifyDebugger.LogError (string.Format ("Could not reach service. It could be internet problems."));
			r.statusUploadMsg = "Could not reach service. It could be internet problems";
		}

		doneCallback (JsonConvert.SerializeObject (r));

		Destroy (gameObject);
	}

	/// <summary>
	/// Callback to get the progress of a upload.
	/// </summary>
	/// <param name="request">Request in progress.</param>
	/// <param name="uploaded">Quantity of bytes uploaded.</param>
	/// <param name="length">Total length of the file to be uploaded.</param>
	void onUploadProgress (HTTPRequest request, long uploaded, long length)
	{
		// Progress fraction, for example 512 of 2048 gives 0.25. The JSON sends raw byte counts
		// instead, cast to int, so values above int.MaxValue overflow.
		float p = (float)uploaded / (float)length;
		OnProgressReturnJson p2 = new OnProgressReturnJson ();
		p2.fileId = id.ToString ();
		p2.totalBytesExpectedToSend = (int)length;
		p2.totalBytesSent = (int)uploaded;

		progressCallback (JsonConvert.SerializeObject (p2));
	}

	/// <summary>
	/// Initializes the requester.
	/// </summary>
	/// <param name="i">The iOS agent identifier.</param>
	/// <param name="done">Callback with the state of the process.</param>
	/// <param name="progress">Callback with the progress on percentage.</param>
	public void init (int i, ReturnWhenDone done, ReturnWhenDone progress, UploadCallParameters param)
	{
		id = i;
		doneCallback = done;
		progressCallback = progress;
		// All four fields must be set before UploadFile or the dialog callbacks use them.
		parameters = param;
		// Check for upload type to open select pictures dialog
		if (parameters.transferProtocol == (int)FileTransferProtocol.HTTP) {
			// Open FD
			FileDialog dialog = (FileDialog)Instantiate (Resources.Load<FileDialog> (FileDialogPrefabPath),
				new Vector3 (Camera.main.transform.position.x, 
					Camera.main.transform.position.y, 
					Camera.main.transform.position.z + 100), Quaternion.identity);

			dialog.bytesDestination = OnSelectFile;
			dialog.cancelCall = OnCancel;
		} else {
			// Upload from URL.
			UploadFile ();
		}
	}

	// Upload file dialog or file from URL by default.
	public static void CreateUploader (int id, ReturnWhenDone done, ReturnWhenDone progress, UploadCallParameters param)
	{
		FileUploader fu = new GameObject ("FileUploader").AddComponent<FileUploader> ();
		fu.init (id, done, progress, param);
	}

	private static int lastUploadId = 0;

	/// <summary>
	/// Handles UploadManager's upload requests: one uploader for each request, reporting back to
	/// the component that asked.
	/// </summary>
	public static void RequestUpload (UploadComponent component)
	{
		int uploadId = ++lastUploadId;
		component.fileIdentifier = uploadId.ToString ();

		UploadCallParameters param = new UploadCallParameters ();
		param.uploadServerURL = MasterData.UploadServerURL;
		param.uploadBucket = MasterData.UploadBucket;
		param.filename = component.useSystemFileName ? string.Empty : component.uploadedFileName;
		param.folderName = component.folderNameToUpload;
		param.date = component.uploadedFileExpirationDate;
		param.fileTypeToUpload = (int)component.fileTypeToUpload;
		param.transferProtocol = (int)component.transferProtocol;
		param.allowOverride = component.allowOverride;

		CreateUploader (uploadId, (response) => {
			OnFinishReturnJson r = JsonConvert.DeserializeObject<OnFinishReturnJson> (response);
			component.UploadedFinishided (r.sucessRet, r.fileToken, r.statusUploadMsg, r.nameFile);
		}, (response) => {
			OnProgressReturnJson p = JsonConvert.DeserializeObject<OnProgressReturnJson> (response);
			float fraction = p.totalBytesExpectedToSend > 0 ? (float)p.totalBytesSent / p.totalBytesExpectedToSend : 0f;
			component.UploadProgressCallback (p.totalBytesSent, p.totalBytesExpectedToSend - p.totalBytesSent, fraction);
		}, param);
	}

	/// <summary>
	/// A delegate for the return of the call. Unity's Native JSON Utility
	/// does not handle well JSON arrays, so a string is being sent as a way
	/// to build JSON arrays in C#.
	/// </summary>
	/// <param name="response">Response.</param>
	public delegate void ReturnWhenDone(string response);

}
