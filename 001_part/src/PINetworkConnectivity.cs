using System;
using UnityEngine;

public class PINetworkConnectivity : MonoBehaviour
{
	// should be static. This one is for Apple as only one instance is allowed. Whoever calls it sets the requestabel.
	private static EventHandler<NetworkConnectivityRequestArgs> ConnectionInvoker;

	public static event EventHandler<NetworkConnectivityRequestArgs> ConnectionRequest
	{
		add { ConnectionInvoker += value; }
		remove { ConnectionInvoker -= value; }
	}

	/// <summary>
	/// Asks the subscribers, which are expected to put a bool into args.obj. With no subscriber, or
	/// no answer, the result is false.
	/// </summary>
	public bool IsConnected()
	{
		NetworkConnectivityRequestArgs args = new NetworkConnectivityRequestArgs(null);
		if (ConnectionInvoker != null)
		{
            ConnectionInvoker(this, args);
        }

		return args.obj != null && (bool)args.obj;
	}
}
