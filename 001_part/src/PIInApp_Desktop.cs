/*
 * Reports in-app purchases as unsupported: buying and restoring each log an error and
 * synchronously call the callback with a NotSupported result carrying the same message.
 */
using System;
using UnityEngine;

public class PIInApp_Desktop : PIInApp
{
	public override void BuyItem(string itemID, Action<InAppResultArgs> resultAction)
	{
		string message = "In-App not supported on current platform";
		UnifyDebugger.LogError(message);

		resultAction(new InAppResultArgs(InAppResult.NotSupported, message));
	}

	public override void RestorePurchases(Action<InAppResultArgs> resultAction)
	{
		string message = "In-App not supported on current platform";
		UnifyDebugger.LogError(message);

		resultAction(new InAppResultArgs(InAppResult.NotSupported, message));
	}
}
