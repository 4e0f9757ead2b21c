using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  Each of this components are managed by the DefaultMenuTemplate. This is the main component used to
///  visually represent depth levels in the hierarchy system in this RI Book version.
/// </summary>
public class HierarchyDepthMenuObject : MonoBehaviour
{
    /// <summary> Rect transform that will have all button icons as children. </summary>
    public RectTransform nodesScrollableArea;
    /// <summary> Rect transform that has all icons inside, so it can be limited. </summary>
    public RectTransform scrollRectArea;
    /// <summary> Scroll rect associated to limit the list of button nodes inside this menu area. </summary>
    public ScrollRect nodeAreaScrollRect;
    /// <summary> Text that represents the level of the hierarchy depth associated to this menu (i.e Channel, Class, SubClass, ... ) </summary>
    public Text headerText;
    /// <summary> Component that is used to update height as the button nodes area gets bigger with more children added. </summary>
    public LayoutElement nodesAreaLayoutElement;
    /// <summary> Canvas group associated to this component, this is used for showing/hidding the object. </summary>
    public CanvasGroup canvasGroup;
    /// <summary> Fade that is activated when the RectScroller reachs the end of the right side. </summary>
    public CanvasGroup leftFadeAreaCanvasGroup;
    /// <summary>
    /// Both fades are driven every frame by Update from the scroll position.
    /// </summary>
    public CanvasGroup rightFadeAreaCanvasGroup;

    /// <summary> Icon node selected by the user. </summary>
    [HideInInspector] public DefaultNodeIcon iconSelected = null;
    /// <summary> Hierarchy depth's parent node. </summary>
    [HideInInspector] public HierarchyNode parentNode;

    /// <summary> Height initially set to the nodes area. This is because we want to change its value, but restore it later one. </summary>
    private float nodesAreaInitialHeight = 0f;
    
    /// <summary> Hierarchy depth related or level. </summary>
    [HideInInspector]
    public int depth = 0;

    /// <summary> List of the button nodes that belong to this hierarchy depth. </summary>
    [HideInInspector]
    public List<DefaultNodeIcon> defaultNodeIconList = new List<DefaultNodeIcon>();

    /// <summary>
    /// Distance in pixels over which an edge fade goes from 0 to 1; set in Awake.
    /// </summary>
    private float fadeConstant = 0f;


    public float nodesAreaAnimationPeriod = 0.27f;
    public float showAnimationPeriod = 0.27f;

    private bool _nodesAreaIsVisible = true;
    public bool nodesAreaIsVisible
    {
        get 
        {
            return _nodesAreaIsVisible;
        }
        set
        {
            if(_nodesAreaIsVisible != value)
            {
                ShowNodesArea(value, true);
            }
        }
    }

    /// <summary>
    /// Unity creates MonoBehaviours through AddComponent or Instantiate and never calls this
    /// constructor.
    /// </summary>
    public HierarchyDepthMenuObject(int depthRelated, string name)
    {
        depth = depthRelated;
        headerText.text = name;
    }

    private void Update()
    {
        // Content that fits the visible area with less than fadeConstant to spare shows no fades.
        if (this.nodeAreaScrollRect.content.rect.width <= this.scrollRectArea.rect.width + fadeConstant)
        {
            this.leftFadeAreaCanvasGroup.alpha = 0.0f;
            this.rightFadeAreaCanvasGroup.alpha = 0.0f;
        }
        else
        {
            var totalDisplacedDistance = this.nodeAreaScrollRect.content.rect.width - this.scrollRectArea.rect.width;

            // Example: 1000 px of overflow at position 0.1 gives 100 px, so the left fade is at
            // 0.5.
            if (this.nodeAreaScrollRect.horizontalNormalizedPosition * totalDisplacedDistance < fadeConstant)
            {
                this.rightFadeAreaCanvasGroup.alpha = 1.0f;
                this.leftFadeAreaCanvasGroup.alpha = this.nodeAreaScrollRect.horizontalNormalizedPosition * totalDisplacedDistance / fadeConstant;
            }
            else if (this.nodeAreaScrollRect.horizontalNormalizedPosition * totalDisplacedDistance >= fadeConstant && (1.0f - this.nodeAreaScrollRect.horizontalNormalizedPosition) * totalDisplacedDistance >= fadeConstant)
            {
                this.rightFadeAreaCanvasGroup.alpha = 1.0f;
                this.leftFadeAreaCanvasGroup.alpha = 1.0f;
            }
            else
            {
                this.rightFadeAreaCanvasGroup.alpha = (1.0f - this.nodeAreaScrollRect.horizontalNormalizedPosition) * totalDisplacedDistance / fadeConstant;
                this.leftFadeAreaCanvasGroup.alpha = 1.0f;
            }
        }

    }

    private void Awake()
    {
        this.fadeConstant = 200f;
        // Height is read once at Awake so the nodes area can fold to zero and later open to its
        // layout height again.
        this.nodesAreaInitialHeight = nodesAreaLayoutElement.preferredHeight;
    }

    //////////////////////////////////////// Animation callbacks ////////////////////////////////////////
    #region Animations

    private void OnUpdateNodesAreaHeight(float height)
    {
        this.nodesAreaLayoutElement.preferredHeight = height;
    }
    private void OnUpdateAlpha(float alpha)
    {
        this.canvasGroup.alpha = alpha;
    }

    private void OnUpdateAlphaEnd(bool show)
    {
        // A row is deactivated only after its fade-out ends; showing reactivates it before the
        // fade starts.
        gameObject.SetActive(show);
    }

    #endregion first

    //////////////////////////////////////// Array Management ////////////////////////////////////////
    #region Array Management
    /// <summary>
    /// Sets the selection of the DefaultNodeIcon being passed as parameter, so the Controller can manage
    /// when next time Selection is set the state icon change.
    /// </summary>
    /// <param name="defaultNodeIcon"></param>
    public void SetSelection(DefaultNodeIcon defaultNodeIcon)
    {
        if (!this.defaultNodeIconList.Contains(defaultNodeIcon))
        {
            UnifyDebugger.LogError("Menu node selection error: could not find node selected.");
            return;
        }

        this.iconSelected = defaultNodeIcon;
        this.SetName(defaultNodeIcon.nodeName);
    }

    public void SetName(string name)
    {
        this.headerText.text = name;
    }

    /// <summary>
    /// This function is invoked only when the default node prefab is created for this channel.
    /// All default icons created are placed in the scrollable area of this management level.
    /// </summary>
    public bool PlaceDefaultNode(Transform nodeTransform)
    {
        var defaultNodeIcon = nodeTransform.GetComponent<DefaultNodeIcon>();
        if (defaultNodeIcon == null)
        {
            UnifyDebugger.LogError("Unexpected transform received.");
            return false;
        }

        defaultNodeIcon.parentHierarchyDepthMenuObject = this;
        nodeTransform.SetParent(this.nodesScrollableArea.transform, false);

        this.defaultNodeIconList.Add(defaultNodeIcon);

        return true;
    }
    #endregion

    /// <summary>
    /// Shows the nodes area, also known as rect transform where the channel icons are placed. 
    /// Done in order to support the fold channel action.
    /// </summary>
    /// <param name="show"></param>
    /// <param name="immediate"></param>
    public void ShowNodesArea(bool show, bool immediate = false)
    {
        // The tween runs on the layout element's object, so it is stopped there; its updates go to
        // this object through onupdatetarget.
        iTween.Stop(this.nodesAreaLayoutElement.gameObject);
        var toValue = show == false ? 0f : this.nodesAreaInitialHeight;
        // The flag changes at once, before any animation finishes, so a toggle during a fold
        // reverses it.
        _nodesAreaIsVisible = show;

        if (immediate)
        {
            this.nodesAreaLayoutElement.preferredHeight = toValue;
        }
        else
        {
            Hashtable targetIdleValues = iTween.Hash(
                "from", this.nodesAreaLayoutElement.preferredHeight,
                "to", toValue,
                "time", this.nodesAreaAnimationPeriod,
                "onupdate", "OnUpdateNodesAreaHeight",
                "onupdatetarget", this.gameObject
            );

            iTween.ValueTo(this.nodesAreaLayoutElement.gameObject, targetIdleValues);
        }
    }

    /// <summary>
    /// Toggles the visibility of the channel area in which all the child nodes are displayed, this is related to the "channels" feature
    /// where some channels can be folded to give more visibility to other channels. Uses ShowNodes() to shoe the area.
    /// </summary>
    public void ToggleNodesAreaVisibility()
    {
        this.ShowNodesArea(!this._nodesAreaIsVisible);
    }

    /// <summary>
    /// This function shows the actual HierarchyDepthMenuObject, which contains the name of the hierarchy level 
    /// and also the list of node icons associated to this channel level.
    /// </summary>
    /// <param name="show"></param>
    /// <param name="immediate"></param>
    public void Show(bool show, bool immediate = false)
    {
        // Stops any running fade before starting a new one, so overlapping show and hide calls
        // cannot fight.
        iTween.Stop(this.gameObject);
        var toValue = show == false ? 0f : 1f;

        // Activates before fading in because iTween does not run on inactive objects.
        if (show)
        {
            gameObject.SetActive(show);
        }

        if (immediate)
        {
            this.canvasGroup.alpha = toValue;
            gameObject.SetActive(show);
        }
        else
        {
            Hashtable targetIdleValues = iTween.Hash(
                "from", this.canvasGroup.alpha,
                "to", toValue,
                "time", this.showAnimationPeriod,
                "onupdate", "OnUpdateAlpha",
                "oncomplete", "OnUpdateAlphaEnd",
                "oncompleteparams", show
            );

            iTween.ValueTo(gameObject, targetIdleValues);
        }
    }

    /// <summary>
    /// Used to update content properly.
    /// </summary>
    /// <param name="menuIcons"></param>
    public List<MenuIconBase> ClearIcons(List<MenuIconBase> menuIcons)
    {
        var childNodes = HierarchyManager.instance.nodeTree.GetChildNodes(parentNode);
        // Check for icons that are still active and remove them from the list.
        for (var j = 0; j < this.defaultNodeIconList.Count; j++)
        {
            // Icons go when a download-only icon has no download running, or when a node icon's
            // first uri is no longer among the parent's children.
            if((defaultNodeIconList[j].representedMenuNode == null && !defaultNodeIconList[j].downloadInProgress) ||
               (defaultNodeIconList[j].representedMenuNode != null && !childNodes.Any(x => x.uri[0] == defaultNodeIconList[j].representedMenuNode.uri[0])))
            {
                menuIcons.Remove(defaultNodeIconList[j]);
                Destroy(defaultNodeIconList[j].gameObject);
                // The index steps back after removal so the element moved into this slot is not
                // skipped.
                defaultNodeIconList.RemoveAt(j);
                j--;
            }
        }

        return menuIcons;
    }

    public void UpdateIcons()
    {
        for (var i = 0; i < defaultNodeIconList.Count; i++)
        {
            // Only hidden download-only icons are shown again, once their package reports updates.
            if(defaultNodeIconList[i].representedMenuNode == null && !defaultNodeIconList[i].gameObject.activeSelf && AppController.instance.downloadManager.PackageHasUpdates(defaultNodeIconList[i].downloadComponent.packagePrefix))
            {
                defaultNodeIconList[i].gameObject.SetActive(true);
            }
        }
    }
}
