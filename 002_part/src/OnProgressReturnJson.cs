/*
 * FileUploader fills this with the file id and the bytes sent and expected, as ints, then
 * serializes it to JSON.
 */
using UnityEngine;

public class OnProgressReturnJson
{
	public string fileId { get; set; }

	public int totalBytesSent { get; set; }

	public int totalBytesExpectedToSend { get; set; }
}
