/*
 * Base for modules that sit under an ExternalModuleComponent in the hierarchy. Subclasses describe
 * their actions and events through GetActions and GetEvents, and send events through RaiseEvent.
 * RaiseEvent forwards to the nearest ancestor ExternalModuleComponent, which is found by a lazy
 * walk up the parents. With no such ancestor, the module runs on its own: OnGUI draws one button
 * per action, and raised events are only logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseExternalModule : ActionReceiver{

	#region External Action and Event Methods
	// these methods dont need to be overriden, they are here so the developer DOESNT need to override the gameobject methods
	public virtual void GetEvents(out string[] eventNames) { eventNames = new string[0]; }
	/// <summary>
	/// The two arrays are paired by index: OnGUI calls actionMethods[a] for each actionNames[a], so
	/// both must have the same length.
	/// </summary>
	public virtual void GetActions(out string[] actionNames, out Action[] actionMethods) {
		actionNames=new string[0];
		actionMethods=new Action[0];
	}
	#endregion

	#region private vars
	ExternalModuleComponent _myComponent;
	#endregion

	#region abstract definitions (must be overrided)
	public abstract Vector2 rectSize {get;set;}

	public abstract void OnInstantiate();

	public abstract void SetVisible(bool isVisible);

	public abstract void SetTouchable(bool isTouchable);

	#endregion

	public override Dictionary<string, Action> actionsList { get { return null; } }
	public override Dictionary<string, EventHandler<EventArgs>> eventsList { get { return null; } }
	
	#region internal methods (can't be overrided)
	ExternalModuleComponent myComponent{
		get{ 
			// A component, once found, is cached. While none is found, the parent walk repeats on
			// every access.
			if(_myComponent==null){
					//search the defined component that should have the parent, if they dont have a parent it means game parent wasnt defined
					Transform curTransform = transform.parent;
					while(curTransform != null){
						
						if(curTransform.GetComponent<ExternalModuleComponent>()!=null){
							_myComponent = curTransform.GetComponent<ExternalModuleComponent>();
							break;
						}
					
						curTransform = curTransform.transform.parent;
					}


			}
			return _myComponent;
		}
	}
	
	
	void OnGUI()
	{
		// With no hosting component, each action gets its own button so it can be triggered
		// directly.
		if(myComponent==null){
			string[] actionNames;
			Action[] actionMethods;
			GetActions( out actionNames, out actionMethods);
			
			for(int a= 0; a<actionNames.Length;a++){
				if(GUILayout.Button(actionNames[a])) actionMethods[a]();
			}
		}
	}

	protected void RaiseEvent(string eventName){
		if(myComponent!=null){
			myComponent.RaiseEvent(eventName);
		}else{
			UnifyDebugger.Message( string.Format("Raising event \"{0}\"",eventName));
		}
	}
	public void RaiseEvent(EventHandler<EventArgs> eventHandler){
		if(myComponent!=null){
			myComponent.RaiseEvent(eventHandler);
		}else{
			UnifyDebugger.Message( string.Format("Raising event \"{0}\"",eventHandler));
		}
	}


	#endregion
}
