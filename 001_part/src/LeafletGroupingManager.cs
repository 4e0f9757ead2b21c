/*
 * Coordinates a group of leaflets. When a leaflet reports OnSnapFinished, the manager flips that
 * leaflet's opened state and raises its opened or closed event. Only when the leaflet has just
 * opened are the other leaflets closed or brought back from the top, as the source's intClose and
 * intOnTop flags select. CloseAllLeaflets closes every leaflet and raises the group event. The
 * leaflet list is built once, and the manager destroys itself when the list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeafletGroupingManager : BaseGroupingManager
{
	public static readonly string evAllLeafletsClosed = "All Leaflets Closed";

	[SuperTriggerEvent(allLeafletsClosedEventName, allLeafletsClosedEventDesc)]
	public event EventHandler<System.EventArgs> allLeafletsClosedEvent
	{
		add { allLeafletsClosedInvoker += value; }
		remove { allLeafletsClosedInvoker -= value; }
	}

	private const string closeAllLeafletsActionName = "Close All Leaflets";
	private const string closeAllLeafletsActionDesc = "Description for the <b>Close All Leaflets</b> action.";

	private const string allLeafletsClosedEventName = "All Leaflets Closed";
	private const string allLeafletsClosedEventDesc = "Description for the <b>All Leaflets Closed</b> event.";

	private EventHandler<System.EventArgs> allLeafletsClosedInvoker;

	public void OnSnapFinished(LeafletComponent source)
	{
		LeafletComponent leaflet;
		// Captured before the loop flips source.opened; true means this snap opens the source, and
		// only in that case are the other leaflets touched.
		bool wasOpened = !source.opened;

		foreach (ActionReceiver item in itemList)
		{
			leaflet = item as LeafletComponent;
			// Toggles the source: a closed leaflet opens and goes to the top if intOnTop is set,
			// while an open leaflet closes.
			if (leaflet == source){
				if (!source.opened){
					source.opened = true;
					source.RaiseEvent(LeafletComponent.evLeafletOpened);
					if (source.intOnTop)
						source.SendToTop();
				} else {
					source.opened = false;
					source.RaiseEvent(LeafletComponent.evLeafletClosed);
				}
			}
			else if (wasOpened){
				if (source.intClose)
					leaflet.CloseLeaflet();
				if (source.intOnTop)
					leaflet.BackFromTop();
			}
		}
	}


	[SuperTriggerAction(closeAllLeafletsActionName, closeAllLeafletsActionDesc)]
	public void CloseAllLeaflets()
	{
		foreach (ActionReceiver item in itemList)
			(item as LeafletComponent).CloseLeaflet();
		RaiseEvent(evAllLeafletsClosed);
		RaiseEvent(allLeafletsClosedInvoker);
	}

	#region implemented abstract members of BaseGroupingManager

	public override string name { get { return "Leaflet Manager"; }}

	#endregion

	#region implemented abstract members of BaseComponent
	/// <summary>
	/// Keeps only managed leaflets at runtime; if none are found, this manager component is
	/// destroyed.
	/// </summary>
	protected override List<ActionReceiver> itemList {
		get {
			if (_itemList == null){
				_itemList = new List<ActionReceiver>();
				foreach (BaseComponent element in groupComponent.listObjects)
				{
					LeafletComponent component = element.GetComponent<LeafletComponent>();
					if(component != null){
						if(component.isManagedProperty || !Application.isPlaying)
						{
							_itemList.Add(component);
						}
					}	
				}
				if (_itemList.Count == 0)
					Destroy(this);
			}
			return _itemList;
		}
	}

	public override Dictionary<string, Action> actionsList {
		get {
			if (_actionsList == null){
				_actionsList = new Dictionary<string, Action>{
					{closeAllLeafletsActionName, CloseAllLeaflets}
				};	
			}
			return _actionsList;
		}
	}


	public override Dictionary<string, EventHandler<System.EventArgs>> eventsList {
		get {
			if (_eventsList == null){
				_eventsList = new Dictionary<string, EventHandler<System.EventArgs>>();
			}
			return _eventsList;
		}
	}
	#endregion
}
