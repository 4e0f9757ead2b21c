/*
 * Stores each scanned text in newRead and then raises ZbarNewReadEvent; handlers get empty
 * EventArgs, so they read the value from the sender.
 */
using UnityEngine;

public class ZbarListener : MonoBehaviour
{
    //Events
    private System.EventHandler<System.EventArgs> ZbarNewReadEventHandler;

    //Publics
    public string newRead;

    public event System.EventHandler<System.EventArgs> ZbarNewReadEvent
    {
        add { ZbarNewReadEventHandler += value; }
        remove { ZbarNewReadEventHandler -= value; }
    }

    #region Listeners
    void OnNewZbarRead(string _newRead)
    {
        newRead = _newRead;
        // Raising is skipped when nobody has subscribed.
        if(ZbarNewReadEventHandler != null)
            ZbarNewReadEventHandler(this, System.EventArgs.Empty);
    }
    #endregion
}
