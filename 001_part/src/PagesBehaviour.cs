/*
 * Offers one action, Open Location, which asks AppController to open the location named by path
 * and reports the outcome through two events. The action runs a coroutine, so in the fade
 * page-change mode the camera fade can finish before the switch. Each outcome is raised twice:
 * once by event name and once to the delegates attached through the event accessors.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;




using Object = UnityEngine.Object;



// Controls page behaviour
[System.Serializable]
public class PagesBehaviour : BaseBehaviour{
	

	[HideInInspector]
	[SerializeField]
	private string _path = string.Empty;
    private const string pathPropertyName = "Path";
    private const string pathPropertyDesc = "The path of the destination location.";
    [SuperTriggerProperty(pathPropertyName, pathPropertyDesc)]
    public string path{
		get{ return _path;}
		set{ _path = value;}
	}

	[HideInInspector]
	public Object scene = null;

    private const string openLocationActionName = "Open Location";
    private const string openLocationActionDesc = "Opens the configured destination.";
    [SuperTriggerAction(openLocationActionName, openLocationActionDesc)]
    public void OpenLocation(){
		StartCoroutine(OpenLocationCoroutine());
	}

    private const string openSuccessEventName = "Open Success";
    private const string openSuccessEventDesc = "The location has been opened successfully.";
    [SuperTriggerEvent(openSuccessEventName, openSuccessEventDesc)]
    public event EventHandler<System.EventArgs> openSuccessEvent {
        remove {
            openSuccessInvoker -= value;
        }
        add {
            openSuccessInvoker += value;
        }
    }
    private const string openErrorEventName = "Open Error";
    private const string openErrorEventDesc = "An error prevented the location from being opened.";
    [SuperTriggerEvent(openErrorEventName, openErrorEventDesc)]
    public event EventHandler<System.EventArgs> openErrorEvent {
        remove {
            openErrorInvoker -= value;
        }
        add {
            openErrorInvoker += value;
        }
    }

    /// <summary>
    /// Backing delegates for the two events; the add and remove accessors edit these, and the
    /// coroutine passes them to RaiseEvent.
    /// </summary>
    private EventHandler<System.EventArgs> openSuccessInvoker;
    private EventHandler<System.EventArgs> openErrorInvoker;

	void Start(){}

	private IEnumerator OpenLocationCoroutine(){
		// Becomes true only when AppController.OpenLocation returns true, so an empty path, a
		// missing AppController instance and a rejected path all raise the error events.
		bool dispatched = false;
		if(!string.IsNullOrEmpty(path)){
			if(AppController.instance != null){
                if (MasterData.PageChangeMode == MasterData.PageChangeModeEnum.Fade)
                {
                    CameraFadeController.instance.DoFade();
                    // Waits 0.1 seconds past the configured fade time so the fade is over before
                    // the location changes: a fade time of 0.5 waits 0.6 seconds.
                    yield return new WaitForSeconds(MasterData.PageChangeFadeTime + 0.1F);
                }
			
				if(AppController.instance.OpenLocation(path)) dispatched = true;
				else{
					UnifyDebugger.LogWarning("Open Location: invalid Location: "+path, gameObject);
                    if (MasterData.PageChangeMode == MasterData.PageChangeModeEnum.Fade)
                        CameraFadeController.instance.CancelFade();
				}
			}else UnifyDebugger.Message("Open Location: "+path+" not available in editor.");
		}else UnifyDebugger.LogWarning("Open Location: path is empty.", gameObject);
	
		if(dispatched){
			RaiseEvent(openSuccessEventName);
			RaiseEvent(openSuccessInvoker);
		}else{
			RaiseEvent(openErrorEventName);
			RaiseEvent(openErrorInvoker);
		}
	}

	private string GetDescription(){
		// Shows the path in brackets: "Intro" gives "[Intro]", and an empty path gives "[]".
		string description = "["+path+"]";
		return description;
    }

    public override string name {
        get {
            return "Pages";
        }
    }

    public override string description {
        get {
            return GetDescription();
        }
    }

    public override System.Collections.Generic.Dictionary<string, System.Action> actionsList {
        get {
            if (_actionsList == null) {
                _actionsList = new System.Collections.Generic.Dictionary<string, System.Action>() {
                    { openLocationActionName, OpenLocation },
                };
            }

            return _actionsList;
        }
    }

    public override System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>> eventsList {
        get {
            if (_eventsList == null) {
                // Both event names are listed with null handlers.
                _eventsList = new System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>>(){
                    { openSuccessEventName, null },
                    { openErrorEventName, null },
                };
            }

            return _eventsList;
        }
    }

    public override SuperTriggerDataSource GetAutotriggerActionSource() {
        SuperTriggerDataSource dataSource = new SuperTriggerDataSource();
        dataSource.obj = this;
        // The key is the method name read from a delegate, "OpenLocation", so it stays tied to the
        // method rather than to a typed string.
        dataSource.key = new Action(OpenLocation).Method.Name;
        dataSource.reflectionType = SuperTriggerReflectionType.METHOD;

        return dataSource;
    }
}
