/*
 * Plain data record with an identifier, a status message and an integer result code.
 */
using UnityEngine;

public class OnCallbackReturnJson
{
	public string delegateId { get; set; }

	public string statusUploadMsg { get; set; }

	public int sucessRet { get; set; }
}
