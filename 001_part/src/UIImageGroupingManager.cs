/*
 * Groups the UI images of a group object so that one image can be kept while the others are
 * hidden, or all can be hidden at once. The item list is collected lazily from the group's
 * objects, taking each UIImageComponent that is managed, or any one found when not playing.
 * HideImages sets visibleSelf to false on every image but the source and surrounds that with
 * change-started and change-finished notifications. HideAllImages hides every image and then
 * announces it both by name and through its subscribed delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIImageGroupingManager : BaseGroupingManager {

    #region values

    private const string hideAllImagesActionName = "Hide All Images";
    private const string hideAllImagesActionDesc = "Hides all of the images";

    private const string allImagesHiddenEventName = "All Images Hidden";
    private const string allImagesHiddenEventDesc = "Triggered when all of images are hidden";
    private const string changeStartedEventName = "Change Started";
    private const string changeStartedEventDesc = "Triggered when a change starte";
    private const string changeFinishedEventName = "Change Finished";
    private const string changeFinishedEventDesc = "Triggered when a change starte";

    #endregion

    #region variables

    /// <summary>
    /// Storage behind the custom event accessors below; handlers added to those events are
    /// collected here and invoked by HideImages and HideAllImages.
    /// </summary>
    EventHandler<EventArgs> allImagesHiddenInvoker;
    EventHandler<EventArgs> changeStartedInvoker;
    EventHandler<EventArgs> changeFinishedInvoker;
	
	public static readonly string evAllImagesHidden = "All Images Hidden";
	public static readonly string evChangeStarted = "Change Started";
	public static readonly string evChangeFinished = "Change Finished";

    #endregion

    [SuperTriggerEvent("All Images Hidden", "Triggered when all of images are hidden")]
    public event EventHandler<EventArgs> allImagesHiddenEvent {
        add { allImagesHiddenInvoker += value; }
        remove { allImagesHiddenInvoker -= value; }
    }
    [SuperTriggerEvent("Change Started", "Triggered when a change starte")]
    public event EventHandler<EventArgs> changeStartedEvent {
        add { changeStartedInvoker += value; }
        remove { changeStartedInvoker -= value; }
    }
    [SuperTriggerEvent("Change Finished", "Triggered when a change starte")]
    public event EventHandler<EventArgs> changeFinishedEvent {
        add { changeFinishedInvoker += value; }
        remove { changeFinishedInvoker -= value; }
    }

    /// <summary>
    /// Example: with images A, B and C and source C, A and B become hidden and C is left untouched,
    /// so C stays visible only if it already was.
    /// </summary>
    public void HideImages(UIImageComponent source) {
        //Broadcast change has begun
        RaiseEvent(changeStartedInvoker);

        UIImageComponent image;
        // The cast below depends on the item list containing only UIImageComponent entries, as
        // built by the itemList getter.
        foreach (ActionReceiver item in itemList) {
            //Get the ActionReceiver as UIImage
            image = item as UIImageComponent;
            //Filter out the source image
            if (image != source) {
                //Hide image if it's not the selected one
                image.visibleSelf = false;
            }
        }
        //Broadcast change has finished
        RaiseEvent(changeFinishedInvoker);
    }

    [SuperTriggerAction(hideAllImagesActionName, hideAllImagesActionDesc)]
    //Hide all of the images
    public void HideAllImages() {
        // Every image, the one that triggered the change included, is hidden here.
        foreach (ActionReceiver item in itemList) {
            //Get the ActionReceiver as UIImage and hide the image
            (item as UIImageComponent).visibleSelf = false;
        }
        //Broadcast that all images are hidden
        RaiseEvent(evAllImagesHidden);
        // The name-based raise goes through eventsList, while this one calls the handlers
        // subscribed via allImagesHiddenEvent.
        RaiseEvent(allImagesHiddenInvoker);
    }

    #region properties

    public override string name {
        get { return "UI Image Manager"; }
    }

    protected override List<ActionReceiver> itemList {
        get {
            // Filled only once; the cached list is reused on later calls even if the group's
            // objects change.
            if (_itemList == null) {
                _itemList = new List<ActionReceiver>();
                foreach (BaseComponent b in groupComponent.listObjects) {
                    //Get the UI Image
                    UIImageComponent ib = b.GetComponent<UIImageComponent>();
                    if (ib != null) {
                        // Outside play mode every image is listed regardless of isManagedProperty,
                        // so editor tooling sees the whole group.
                        if (ib.isManagedProperty || !Application.isPlaying)
                            _itemList.Add(ib);
                    }
                }
                if(_itemList.Count == 0)
                {
                    // With no images the manager destroys itself, and the empty list is still
                    // cached and returned, so callers iterate over nothing.
                    Destroy(this);
                }
            }
            return _itemList;
        }
    }
    public override Dictionary<string, Action> actionsList {
        get {
            if (_actionsList == null) {
                // Lazily created; its single key matches the SuperTriggerAction name, so lookup by
                // that name calls HideAllImages.
                _actionsList = new Dictionary<string, Action>()
                {
                    {hideAllImagesActionName, HideAllImages}
                };
            }
            return _actionsList;
        }
    }
    public override Dictionary<string, EventHandler<EventArgs>> eventsList {
        get {
            if (_eventsList == null) {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>()
                {
                    { evAllImagesHidden, null}
                };
            }
            return _eventsList;
        }
    }

    #endregion

}
