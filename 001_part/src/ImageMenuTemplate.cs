using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Class that draw in a layout. This class will use the iconPrefab and instantiate in the right position in the layout.
/// </summary>
public class ImageMenuTemplate : MenuTemplateBase
{
    /// <summary>
    /// Prefab that represent the downloadable object.
    /// </summary>
    public DownloadablePackageIcon downloadablePrefab;
    /// <summary>
    /// RectTransform of the panel used to place the downloadables
    /// </summary>
    public RectTransform displayRectTransform;
    public RectTransform downloadRectTransform;
    /// <summary>
    /// BackHistory button to allow the user go backward in the history.
    /// </summary>
    public Button BackHistoryButton;

    /// <summary>
    /// Max Depth Range of how many levels are shown to the user.
    /// </summary>
    public int maxNodeDepthRangeInt = 1;
    /// <summary>
    /// List of Downloadable items present in this menu
    /// </summary>
    private List<DownloadablePackageIcon> downloadableIcons = new List<DownloadablePackageIcon>();
    /// <summary>
    /// Inherits from base. Called when the app initializes to this template.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        // The Inspector int is cast to ushort; negative or overlarge values wrap around.
        maxNodeDepthRange = (ushort)maxNodeDepthRangeInt;
    }
    /// <summary>
    /// Draw the nodes in the layout
    /// </summary>
    /// <param name="parentNode">Parent Node to draw its children</param>
    /// <param name="_maxNodeDepthRange">Max Depth of the node tree</param>
    public override void DisplayNodes(HierarchyNode parentNode, ushort _maxNodeDepthRange)
    {
        bool downloadCheck = false;

        // The back button shows only from depth 3 on; depths 1 and 2 rely on leaving through the
        // app controller instead.
        if (currentNodeDepth > 2)
        {
            BackHistoryButton.gameObject.SetActive(true);
        }
        else
        {
            BackHistoryButton.gameObject.SetActive(false);
        }

        ushort currentMaxNodeDepthRange = 0;
        // Zero means "use the template's configured range", so callers pass 0 for the default.
        if (_maxNodeDepthRange == 0)
        {
            currentMaxNodeDepthRange = maxNodeDepthRange;
        }
        else
        {
            currentMaxNodeDepthRange = _maxNodeDepthRange;
        }

        // Only menuIconPrefab[0] is used below, so one prefab is enough.
        if (menuIconPrefab.Length <= 0)
        {
            UnifyDebugger.LogError("No MenuIconPrefab associated in the ImageMenuTemplate.");
            return;
        }

        base.DisplayNodes(parentNode, currentMaxNodeDepthRange);
        MenuIconBase currentMenuNode = null;
        
        
        // Download icons appear only at one level past the deepest level the app description
        // reports; on any other depth they are destroyed.
        if (!downloadCheck && HierarchyManager.instance.appDescriptionMap.GetMaxDepth() + 1 == currentNodeDepth)
        {
            downloadCheck = true;
        }
        Dictionary<HierarchyNode, string> imageNodesOnScreen = new Dictionary<HierarchyNode, string>();

        foreach (HierarchyNode node in
            HierarchyManager.instance.nodeTree.GetChildNodes(parentNode).Where(x => !menuIcons.Any(u => u.representedMenuNode.uri[0] == x.uri[0])))
        {
            currentMenuNode = Instantiate(menuIconPrefab[0]);
            currentMenuNode.representedMenuNode = node;
            currentMenuNode.DrawIcon();
            // The cast assumes prefab 0 carries an ImageMenuIcon; any other MenuIconBase throws
            // here.
            if (((ImageMenuIcon)currentMenuNode).menuIconImageSize != ImageMenuIcon.MenuIconImageSize.NONE)
            {
                imageNodesOnScreen.Add(node, "ImagePath");
            }
            currentMenuNode.gameObject.transform.SetParent(displayRectTransform.transform, false);
            menuIcons.Add(currentMenuNode);
            
            // Icons stay in menuIcons when hidden, so their depths keep counting in later range
            // checks and removals.
            if (currentMenuNode.representedMenuNode.data.depth > currentNodeDepth + currentMaxNodeDepthRange
                  || currentMenuNode.representedMenuNode.data.depth < currentNodeDepth)
            { 
                currentMenuNode.gameObject.SetActive(false);
            }
            else
            { 
                currentMenuNode.gameObject.SetActive(true);
            }
        }

        if (downloadCheck)
        {
            ShowDownloadPackagesIcons();
        }
        else
        {
            DestroyDownloadPackagesIcons();
        }

    }
    /// <summary>
    /// Inherits from base. Called when a new icon is added to the menu after an click event. 
    /// In other words, after a create children click event. This should only be used really if the menu layout is not infinite.
    /// </summary>
    /// <param name="nodeUpdated">New Node that is being update in the screen. It exists already but is not being shown in the menu.</param>
    public override void UpdateNodesFromIconClick(MenuIconBase nodeUpdated)
    {
        // The node being left is pushed to history before currentNode changes, so GoBackInHistory
        // pops back to it.
        SaveNodeAccess(currentNode);
        DisplayNodes(nodeUpdated.representedMenuNode, 0);
        foreach (MenuIconBase menuIcon in menuIcons)
        {
            menuIcon.gameObject.SetActive(menuIcon.representedMenuNode.data.depth > currentNodeDepth + maxNodeDepthRange
                    || menuIcon.representedMenuNode.data.depth < currentNodeDepth ? false : true);
        }
        base.UpdateNodesFromIconClick(nodeUpdated);
    }
    /// <summary>
    /// Inherits from base. Used store the history of icons.
    /// </summary>
    /// <param name="nodeAccessed">Node accessed that should be stored in the history.</param>
    public override void SaveNodeAccess(HierarchyNode nodeAccessed)
    {
        base.SaveNodeAccess(nodeAccessed);
    }
    /// <summary>
    /// Inherits from base. Overriten to track if the Downloadables icons should be updated with the nodepth, otherwise will not inherit from base
    /// and will call base directly without check
    /// </summary>
    /// <param name="menuNodeBase">Node clicked. This is overrided because we need the node depth incremented manually, because every IconMenuTemplate, implements a different way to calcule the next node depth.</param>
    protected override void OnIconClicked(MenuIconBase menuNodeBase)
    {
        // The depth is set before base handling so the base depth checks and redisplay use the
        // child level.
        currentNodeDepth = (ushort)(menuNodeBase.representedMenuNode.data.depth + 1);
        base.OnIconClicked(menuNodeBase);
    }
    /// <summary>
    /// Inherits from base. Variation of the class where the download object is not displayed. By paramount it should be outside of the Max Range Depth, otherwise should call base.
    /// </summary>
    /// <param name="nodeClickedDepth">Depth of the node that was clicked.</param>
    /// <returns></returns>
    protected override bool CheckNodeDepth(ushort nodeClickedDepth)
    {
        return base.CheckNodeDepth(nodeClickedDepth);
    }

    /// <summary>
    /// Method to go Backwards in the users history. If its the first icon clicked, it will return to the appmanager and ask to the user to leave the collection.
    /// </summary>
    public void GoBackInHistory()
    {
        if (iconInteractionHistory.Count > 0)
        {
            // A popped null is treated as the root, putting the menu back at depth 1.
            currentNode = iconInteractionHistory.Pop();
            if (currentNode != null)
            {
                currentNodeDepth = (ushort)(currentNode.data.depth + 1);
            }
            else
            {
                currentNodeDepth = 1;
            }


            // Icons deeper than the new visible range are destroyed, not just hidden, so they are
            // rebuilt when visited again.
            MenuIconBase[] menuEToRemove = menuIcons.Where(x => x.representedMenuNode.data.depth > currentNodeDepth + maxNodeDepthRange).ToArray();
            for (int i = 0; i < menuEToRemove.Length; i++)
            {
                menuIcons.Remove(menuEToRemove[i]);
                Destroy(menuEToRemove[i].gameObject);
            }
            foreach (MenuIconBase menuIcon in menuIcons)
            {
                menuIcon.gameObject.SetActive(menuIcon.representedMenuNode.data.depth > currentNodeDepth + maxNodeDepthRange
                        || menuIcon.representedMenuNode.data.depth < currentNodeDepth ? false : true);
            }
        }
        else
        {
            // With empty history, going back leaves this menu for the level above in the app
            // controller.
            AppController.instance.GoLocationUp();
        }
    }

    /// <summary>
    /// Method to spawn the download icon
    /// </summary>
    public void ShowDownloadPackagesIcons()
    {
        DownloadablePackageIcon downloadableIcon = null;

        foreach (string package in AppController.instance.downloadManager.GetDownloadPackageList())
        {
            // Only packages with updates get an icon, and one per prefix, so repeated calls don't
            // stack duplicates.
            if (AppController.instance.downloadManager.PackageHasUpdates(package) && !downloadableIcons.Any(x => x.downloadComponent.packagePrefix == package))
            {
                downloadableIcon = Instantiate(downloadablePrefab);
                downloadableIcon.gameObject.transform.SetParent(downloadRectTransform.transform, false);
                downloadableIcon.SetIcon(package, this);
                downloadableIcons.Add(downloadableIcon);
            }
        }
    }
    /// <summary>
    /// Method to remove the download icon
    /// </summary>
    public void DestroyDownloadPackagesIcons()
    {
        for (int i = 0; i < downloadableIcons.Count; i++)
        {
            Destroy(downloadableIcons[i].gameObject);
        }
        downloadableIcons.Clear();
    }
    /// <summary>
    /// Reload the menu
    /// </summary>
    public void ReloadMenu()
    {
        // Only icons at the current depth are dropped, so DisplayNodes can recreate them; the
        // duplicate filter would otherwise skip them.
        MenuIconBase[] menuEToRemove = menuIcons.Where(x => x.representedMenuNode.data.depth == currentNodeDepth).ToArray();
        for (int i = 0; i < menuEToRemove.Length; i++)
        {
            menuIcons.Remove(menuEToRemove[i]);
            Destroy(menuEToRemove[i].gameObject);
        }
        DisplayNodes(currentNode, maxNodeDepthRange);
    }
    /// <summary>
    /// Unity specific code.
    /// </summary>
    void Start()
    {
        // Creates an EventSystem if the scene lacks one, since UI button clicks need one to
        // arrive.
        if (FindObjectOfType<EventSystem>() == null)
        {
            GameObject go = new GameObject("EventSystem", new System.Type[] { typeof(EventSystem) });
            go.AddComponent<StandaloneInputModule>();
            go.AddComponent<TouchInputModule>();
        }
    }
}
