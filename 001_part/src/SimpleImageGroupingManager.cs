/*
 * Manages the ImageComponents found in a group's objects, exposing one action, "Hide All Images",
 * and one event, "All Images Hidden". The image list, action map and event map are each built on
 * first access and then cached, so later changes to the group's objects are not picked up. Hiding
 * all images raises the event by name and through its own handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SimpleImageGroupingManager : BaseGroupingManager
{
	// Action names
	private const string hideAllImagesActionName = "Hide All Images";
	private const string hideAllImagesActionDesc = "Description for the <b>Hide All Images</b> action.";

	// Event names and descriptions
	public static readonly string evAllImagesHidden = "All Images Hidden";
	private const string allImagesHiddenEventName = "All Images Hidden";
	private const string allImagesHiddenEventDesc = "Description for the <b>All Images Hidden</b> event.";
	private EventHandler<EventArgs> allImagesHiddenInvoker = null;
	[SuperTriggerEvent(allImagesHiddenEventName, allImagesHiddenEventDesc)]
	public event EventHandler<EventArgs> allImagesHiddenEvent
	{
		add
		{
			allImagesHiddenInvoker += value;
		}
		remove
		{
			allImagesHiddenInvoker -= value;
		}
	}

	// Action definitions
	public void HideImages(ImageComponent source)
	{
		foreach (ActionReceiver action in itemList)
		{
			ImageComponent img = action as ImageComponent;
			if (img != source)
				img.visibleSelf = false;
		}
	}
	[SuperTriggerAction(hideAllImagesActionName, hideAllImagesActionDesc)]
	public void HideAllImages()
	{
		foreach (ActionReceiver action in itemList)
		{
			ImageComponent img = action as ImageComponent;
			img.visibleSelf = false;
		}

		// The event is raised twice, once by name through the events list and once through the
		// handlers added to allImagesHiddenEvent.
		RaiseEvent(evAllImagesHidden);
		RaiseEvent(allImagesHiddenInvoker);
	}

	// Interface implementation
	public override string name
	{
		get
		{
			return "Simple Image Manager";
		}
	}

	protected override List<ActionReceiver> itemList
	{
		get
		{
			if (_itemList == null)
			{
				_itemList = new List<ActionReceiver>();
				foreach (BaseComponent baseComponent in groupComponent.listObjects)
				{
					ImageComponent img = baseComponent.GetComponent<ImageComponent>();
					// Add the object if managed or we're editing
					if (img != null && (img.isManagedProperty || !Application.isPlaying))
					{
						_itemList.Add(img);
					}
				}
				// With no matching images the manager destroys itself, though the empty list is
				// still returned.
				if (_itemList.Count == 0)
					Destroy(this);
			}
			return _itemList;
		}
	}

	public override Dictionary<string, Action> actionsList
	{
		get
		{
			if (_actionsList == null)
			{
				_actionsList = new Dictionary<string, Action>() {
						{ hideAllImagesActionName, HideAllImages }
					};
			}
			return _actionsList;
		}
	}

	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get
		{
			if (_eventsList == null)
			{
				// The event is registered with a null handler; the handlers added to
				// allImagesHiddenEvent are kept in allImagesHiddenInvoker instead.
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>() {
						{ evAllImagesHidden, null }
					};
			}
			return _eventsList;
		}
	}
}
