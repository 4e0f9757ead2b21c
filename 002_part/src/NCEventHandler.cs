/*
 * Answers network connectivity requests only while enabled, reporting whether the device currently
 * has any internet reachability.
 */
using UnityEngine;

public class NCEventHandler : MonoBehaviour
{
    void Start () 
    {
	}

    private void OnEnable()
    {
        PINetworkConnectivity.ConnectionRequest += OnConnectionRequest;
    }

    private void OnDisable()
    {
        PINetworkConnectivity.ConnectionRequest -= OnConnectionRequest;
    }

    public void OnConnectionRequest(object sender,NetworkConnectivityRequestArgs args)
    {
        // Writes the answer into args.obj: false for NotReachable, true for carrier or local
        // network reachability.
        args.obj = Application.internetReachability == NetworkReachability.NotReachable? false: true;
    }

    private void OnNetworkConnectivityChanged(bool isConnected)
    {
        UnifyDebugger.Log("NetworkConnectivityChangedEvent: isConnected ? " + isConnected);
    }
}
