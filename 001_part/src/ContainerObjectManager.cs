/*
 * Base for managers placed under a container: it finds the nearest ContainerComponent up the
 * hierarchy and takes the window size, camera and event routing from it. When there is none, it
 * falls back to the screen, the app's main camera and debug messages. Input arrives as normalized
 * window points that subclasses handle in the OnTouch methods and map to rays or centred local
 * positions.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ContainerObjectManager : ActionReceiver {

	public override Dictionary<string, System.Action> actionsList {
		get { return null; }
	}

	public override Dictionary<string, System.EventHandler<System.EventArgs>> eventsList {
		get { return null; }
	}

	private Vector2 windowSize {
		get { return myComponent != null ? myComponent.windowSize : new Vector2(Screen.width, Screen.height); }
	}
	
	/// <summary>
	/// Pixel size the camera renders to: its target texture's size if it has one, otherwise the
	/// window size.
	/// </summary>
	private Vector2 renderSize {
		get { return GetCamera3D().targetTexture != null ? new Vector2(GetCamera3D().targetTexture.width, GetCamera3D().targetTexture.height) : windowSize ; }
	}

	private ContainerComponent _myComponent;
	/// <summary>
	/// Walks up from the parent and caches the first ContainerComponent found; while none is found,
	/// the lookup repeats on each access.
	/// </summary>
	private ContainerComponent myComponent {
		get {
			if (_myComponent == null) {
				for (Transform parent = transform.parent; parent != null; parent = parent.transform.parent) {
					if (parent.GetComponent<ContainerComponent>() != null) {
						_myComponent = parent.GetComponent<ContainerComponent>();
						break;
					}
				}
			}
			
			return _myComponent;
		}
	}

#region debug mouse events map
	private Vector2 currentMousePos;
	
	/// <summary>
	/// Without a container, draws a button per action and turns mouse state into normalized touch
	/// calls; the Repaint check makes each mouse state handled once per frame, since OnGUI runs for
	/// several events.
	/// </summary>
	private void OnGUI() {
		if (myComponent == null) {
			string[] names;
			SimpleAction[] methods;
			GetActions(out names, out methods);
			for (int i = 0; i < names.Length; i++) {
				if (GUILayout.Button(names[i])) {
					methods[i]();
				}
			}
			
			if (Input.GetMouseButtonDown(0) && Event.current.type == EventType.Repaint) {
				currentMousePos = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
				OnTouchBegan(currentMousePos);
			}
			if (Input.GetMouseButton(0) && Event.current.type == EventType.Repaint) {
				Vector2 mousePos = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
				if (mousePos != currentMousePos) {
					OnTouchMoved(mousePos);
					currentMousePos = mousePos;
				}
			}
			if (Input.GetMouseButtonUp(0) && Event.current.type == EventType.Repaint) {
				currentMousePos = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
				OnTouchEnded(currentMousePos);
			}
		}
	}
#endregion debug mouse events map
	
	public delegate void SimpleAction();
	
	public virtual void GetEvents(out string[] eventNames) {
		eventNames = new string[]{};
	}
	
	public virtual void GetActions(out string[] actionNames, out SimpleAction[] actionMethods) {
		actionNames = new string[]{};
		actionMethods = new SimpleAction[]{};
	}
	
	protected void RaiseEvent(string eventName) {
		if (myComponent != null) {
			myComponent.RaiseEvent(eventName);
		} else {
			UnifyDebugger.Message(string.Format("Raising event \"{0}\"", eventName));
		}
	}
	public void RaiseEvent(System.EventHandler<System.EventArgs> eventHandler) {
		if (myComponent != null) {
			myComponent.RaiseEvent(eventHandler);
		} else {
			UnifyDebugger.Message(string.Format("Raising event \"{0}\"", eventHandler));
		}
	}
	
	protected Camera GetCamera3D() {
		return myComponent != null ? myComponent.camera3D : AppController.mainCameraInUse;
	}
	
	protected Ray GetCameraRay(Vector2 normalizedWindowPoint) {
		return GetCamera3D().ScreenPointToRay(Vector2.Scale(renderSize, normalizedWindowPoint));
	}
	
	protected LayerMask GetObjectLayerMask() {
		return 1 << LayerManager.FromFakeToReal(0);
	}
	
	/// <summary>
	/// Scales the point to render pixels, moves the origin to the centre and converts to window
	/// units: with render 512x256 and window 1024x512, the point (0.75, 0.5) gives (384, 128) minus
	/// (256, 128), times 2, so (256, 0).
	/// </summary>
	protected Vector2 WindowToLocalPosition(Vector2 normalizedWindowPoint) {
		return (Vector2.Scale(normalizedWindowPoint, renderSize) - renderSize / 2) * (windowSize.y / renderSize.y);
	}
	
	public virtual void OnTouchBegan(Vector2 normalizedWindowPoint) {}
	public virtual void OnTouchMoved(Vector2 normalizedWindowPoint) {}
	public virtual void OnTouchEnded(Vector2 normalizedWindowPoint) {}
}
