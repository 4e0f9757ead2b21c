/*
 * Event arguments that carry one settable object, given to the constructor.
 */
using System;
using System.Net.NetworkInformation;
using UnityEngine;

public class NetworkConnectivityRequestArgs : EventArgs
{
	public NetworkConnectivityRequestArgs (object obj)
	{
		this.obj = obj;
	}

	public object obj { get; set; }
}
