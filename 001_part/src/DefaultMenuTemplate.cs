using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// RI Book default menu template.
/// </summary>
public class DefaultMenuTemplate : MenuTemplateBase
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////
    //////[Public]/////////////////////////////////////////////////////////////////////////////////////
    /// Componentes relacionados con la navegacion por el hierarchy.
    /// <summary>
    /// Object containing a row of node icons and name of the depth level, along with some actions associated.
    /// </summary>
    public HierarchyDepthMenuObject     hierarchyDepthMenuObjectPrefab;
    /// <summary>
    /// Scroll area of the levels bank. 
    /// Corresponds to a rect transform which replaces a vertical layout group in the Canvas hierarchy, 
    /// so scroll can be performed between multiple levels.
    /// </summary>
    public RectTransform hierarchyDepthMenuObjectScrollableArea;

    /// <summary>
    /// Soft transaction is a mode from MenuManager that draws a single level of the hierarchy above the previous level on 
    /// top of the page and downside the node that was selected, making a soft animation from the first to the second one, so 
    /// at the end everything is exposed on a level of the dimension of the main screen.
    /// </summary>
    public bool     smoothTransactions = true;
    /// <summary>
    /// If a parent node is selected (not a HierarchyDepthMenuObject has been selected) this var decides whether all selected 
    /// hierarchy cells that contain the children of the selected parent will be folded or not.
    /// </summary>
    public bool     foldMenusOnClick = true;
    /// <summary>
    /// If this attribute is set, only nodes in a child group package are not able to fold. Package children are not able to fold always.
    /// If a node does not have children, then renderizes a nature book that represents the selected node.
    /// </summary>
    public bool     ignoreFold = true;
    ///////////////////////////////////////////////////////////////////////////////////////////////////

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    //////[Private]////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// List that contains all the "rows" used to contain children icons. On initialization, there should not be any element here.
    /// </summary>
    private List<HierarchyDepthMenuObject> hierarchyDepthMenuObjectList = new List<HierarchyDepthMenuObject>();

    /// <summary>Flag that indicates that the node update callback has been assigned.</summary>
    private bool callbackSet = false;
    /// <summary>List where updated and already textured nodes are stored.</summary>
    private List<HierarchyNode> coverNodesUpdated = new List<HierarchyNode>();
    /// <summary>
    /// Copy of associatedNodeDepthRange taken after base initialization, used to restore the range
    /// when navigation returns to channel or package depths.
    /// </summary>
    private ushort[]            initialAssociatedNodeDepthRange;
    /// <summary>
    /// First parent node ever passed to DisplayNodes; set once and never replaced afterwards.
    /// </summary>
    private HierarchyNode       initialNode = null;
    ///////////////////////////////////////////////////////////////////////////////////////////////////


    /// <summary>
    /// Template name. It is used for initialization and whenever it is wanted to use 
    /// this MenuTemplate during runtime.
    /// </summary>
    public static readonly string templateName = "DefaultMenuTemplate";

    public override void Initialize()
    {
        base.Initialize();

        // Cloned rather than referenced because UpdateTemplateRange writes into
        // associatedNodeDepthRange[1]; sharing the array would corrupt the saved initial range.
        initialAssociatedNodeDepthRange = associatedNodeDepthRange != null ? (ushort[])associatedNodeDepthRange.Clone() : null;
    }

    /// <summary>
    /// Despliega los primeros nodos correspondientes a los hijos del nodo que se recibe como parametro.
    /// Debe desplegarse hasta la profundidad indicada en el parametro.
    /// </summary>
    /// <param name="parentNode"></param>
    public override void DisplayNodes(HierarchyNode parentNode, ushort _maxNodeDepthRange)
    {
        // Only the first call records the node, so later calls for deeper levels leave it
        // unchanged.
        if (initialNode == null)
        {
            initialNode = parentNode;
        }

        ushort depthRange = 0;
        // Zero means "use the template default", so UpdateNodesFromIconClick passes 0 and
        // UpdateNodes passes maxNodeDepthRange explicitly.
        if (_maxNodeDepthRange == 0) 
        {
            depthRange = maxNodeDepthRange;
        } 
        else
        {
            depthRange = _maxNodeDepthRange;
        }

        /// ************************** This requires a prefab in the template to run succesfully. ***************************
        if (this.menuIconPrefab.Length <= 0)
        {
            // Every icon is instantiated from menuIconPrefab[0], so nothing can be drawn without
            // at least one prefab.
            UnifyDebugger.LogError("No MenuIconPrefab associated in the DefaultMenuTemplate.");
            return;
        }

        base.DisplayNodes(parentNode, depthRange);

        Dictionary<HierarchyNode, string> nodeImageMap = new Dictionary<HierarchyNode, string>();
        HierarchyDepthMenuObject hierarchyDepthMenuObject = null;
        bool titleSet = true;

        /// ***************************** Place containers by depth *******************************

        var hierarchyDepth = parentNode.description.depth + 1;
        // One row object exists per depth; an existing row is reused and its stale icons are
        // cleared instead of creating a duplicate row.
        if (!hierarchyDepthMenuObjectList.Any(x => x.depth == hierarchyDepth))
        {
            // NuevoPrefab es el nuevo contenedor de nodos este es llamado HierarchyDepthMenuObject
            hierarchyDepthMenuObject = (HierarchyDepthMenuObject)UnityEngine.Object.Instantiate(hierarchyDepthMenuObjectPrefab);
            // worldPositionStays is false so the row takes the layout of the scroll area instead
            // of keeping its prefab world transform.
            hierarchyDepthMenuObject.transform.SetParent(this.hierarchyDepthMenuObjectScrollableArea.transform, false);
            hierarchyDepthMenuObject.depth = hierarchyDepth;
            // Only a newly created row gets its header title below; a reused row keeps whatever
            // SetSelection last wrote into it.
            titleSet = false;

            // New rows start with the nodes area fully open, without animation.
            hierarchyDepthMenuObject.ShowNodesArea(true, true);

            if (this.smoothTransactions)
            {
                // Forces alpha to zero and inactive immediately, then fades in, so the new row
                // always animates from invisible.
                hierarchyDepthMenuObject.Show(false, true);
                hierarchyDepthMenuObject.Show(true);
            }

            hierarchyDepthMenuObject.parentNode = parentNode;
            hierarchyDepthMenuObjectList.Add(hierarchyDepthMenuObject);
        }
        else
        {
            // Reused row is re-pointed to the new parent before ClearIcons, because ClearIcons
            // compares icons against this parent's children.
            hierarchyDepthMenuObject = hierarchyDepthMenuObjectList.FirstOrDefault(x => x.depth == hierarchyDepth);
            hierarchyDepthMenuObject.parentNode = parentNode;

            // Elimina de la lista de iconos activos los iconos que el nodo padre solicitado haya deslindado.
            menuIcons = hierarchyDepthMenuObject.ClearIcons(menuIcons);
        }

        /// ***************************** Place new icons in containers *******************************

        MenuIconBase menuNodeBase = null;
        // Depths up to this value are described by the app description map; the next depth holds
        // packages and deeper ones are described by each package's own map.
        var appMaxDepth = HierarchyManager.instance.appDescriptionMap.GetMaxDepth();
        // Example: with an app max depth of 2, depth 3 is the downloadable package row.
        var downloadableDepth = appMaxDepth + 1 == hierarchyDepth;

        // Copied to a list because matched prefixes are removed from it while the children are
        // placed; what remains afterwards are packages with no node yet.
        var packageDownloadsRequired = AppController.instance.downloadManager.GetDownloadPackageList().ToList();
        
        if (hierarchyDepth <= appMaxDepth)
        {
            if (!titleSet)
            {
                hierarchyDepthMenuObject.SetName(TextManager.GetText(HierarchyManager.instance.appDescriptionMap.Get(hierarchyDepth).name));
                titleSet = true;
            }
        }
        else if (appMaxDepth + 1 == hierarchyDepth)
        {
            if(!titleSet)
            {
                hierarchyDepthMenuObject.SetName(TextManager.GetText("Package"));
                titleSet = true;
            }
        }
        else
        {
            if (!titleSet)
            {
                // Estamos leyendo del PackageDescription del nodo padre el que indica el titulo del hierarchy depth.
                hierarchyDepthMenuObject.SetName(TextManager.GetText(parentNode.description.packageDescriptionMap.Get(hierarchyDepth).name));
                titleSet = true;
            }
        }

        // Children already shown are skipped by comparing the first uri element, so repeated calls
        // on the same parent add only new nodes.
        foreach (var menuNode in HierarchyManager.instance.nodeTree.GetChildNodes(parentNode).Where(x => !this.menuIcons.Any(u => u.representedMenuNode.uri[0] == x.uri[0])))
        {
            // If node prefix is among this supported group, do not include. Is not released yet.
            if(downloadableDepth && !string.IsNullOrEmpty(menuNode.data.prefix) && packageDownloadsRequired.Any(x => x == menuNode.data.prefix) && AppController.instance.downloadManager.IsPackagePPBlocked(menuNode.data.prefix))
            {
            }
            else
            {
                // A node whose package is required and blocked gets no icon; every other child
                // gets one.
                menuNodeBase = (MenuIconBase)UnityEngine.Object.Instantiate(this.menuIconPrefab[0]);
                menuNodeBase.representedMenuNode = menuNode;
                menuNodeBase.DrawIcon();

                if (downloadableDepth && !string.IsNullOrEmpty(menuNode.data.prefix) && packageDownloadsRequired.Any(x => x == menuNode.data.prefix) && AppController.instance.downloadManager.PackageHasUpdates(menuNode.data.prefix))
                {
                    // Only package-row nodes whose package is required and has updates show the
                    // download button.
                    menuNodeBase.PrepareDownload();
                }

                if(!string.IsNullOrEmpty(menuNode.data.prefix) && packageDownloadsRequired.Any(x => x == menuNode.data.prefix))
                {
                    // A prefix that has a node is dropped so the loop below does not create a
                    // second, download-only icon for it.
                    packageDownloadsRequired.Remove(menuNode.data.prefix);
                }

                hierarchyDepthMenuObject.PlaceDefaultNode(menuNodeBase.gameObject.transform);

                // Each cover is requested at most once over the template's lifetime, since
                // coverNodesUpdated is never cleared.
                if (!coverNodesUpdated.Contains(menuNode) && HierarchyNodeData.HasData(menuNode.description, HierarchyNodeData.HierarchyNodeDataType.Cover) &&
                    !string.IsNullOrEmpty(menuNode.data.cover))
                {
                    nodeImageMap.Add(menuNode, menuNode.data.cover);
                    coverNodesUpdated.Add(menuNode);
                }

                this.menuIcons.Add(menuNodeBase);
            }
        }

        // Remaining prefixes have no node in the tree yet, so they get download-only icons with no
        // represented node.
        if(downloadableDepth)
        {
            foreach (var prefix in packageDownloadsRequired)
            {
                // Skips prefixes that already have a download-only icon in this row, for example
                // one kept by ClearIcons during a download.
                if (hierarchyDepthMenuObject.defaultNodeIconList.Any(x => x.downloadComponent.packagePrefix == prefix))
                {
                    // Do not add packages that are already added
                }
                else
                {
                    menuNodeBase = (MenuIconBase)UnityEngine.Object.Instantiate(this.menuIconPrefab[0]);
                    menuNodeBase.downloadComponent.packagePrefix = prefix;
                    hierarchyDepthMenuObject.PlaceDefaultNode(menuNodeBase.gameObject.transform);

                    menuNodeBase.PrepareDownload();

                    // Download-only icons without updates stay hidden;
                    // HierarchyDepthMenuObject.UpdateIcons reactivates them once updates appear.
                    if(!AppController.instance.downloadManager.PackageHasUpdates(prefix))
                    {
                        menuNodeBase.gameObject.SetActive(false);
                    }
                }
            }
        }

        // Each redraw scrolls the row back to its left edge.
        hierarchyDepthMenuObject.nodeAreaScrollRect.horizontalNormalizedPosition = 0f;

        if(!callbackSet)
        {
            // Subscribed at most once; the callback unsubscribes itself, so the next DisplayNodes
            // call subscribes again.
            AppController.instance.downloadManager.OnPackagesPrepared += UpdateNodesCallback;
            callbackSet = true;
        }
            
        // Requests covers only for nodes newly added to the map in this call; the map may be
        // empty.
        this.menuManager.GetAssetAsync(nodeImageMap);
    }

    private void UpdateNodesCallback(object sender, EventArgs e)
    {
        // Redraws before unsubscribing; the flag is cleared afterwards, so DisplayNodes calls
        // inside UpdateNodes see it still set and do not subscribe again.
        this.UpdateNodes();
         
        if(callbackSet)
        {
            AppController.instance.downloadManager.OnPackagesPrepared -= UpdateNodesCallback;
            callbackSet = false;
        }
    }

    public override void UpdateNodes()
    {
        for (int i = 0; i < hierarchyDepthMenuObjectList.Count; i++)
        {
            // Redraws every existing row from its own parent node, with the template's default
            // depth range.
            this.DisplayNodes(hierarchyDepthMenuObjectList[i].parentNode, this.maxNodeDepthRange);
        }

        base.UpdateNodes();
    }

    /// <summary>
    /// Update nodes from the request received.
    /// </summary>
    public override void UpdateNodesFromIconClick(MenuIconBase nodeUpdated)
    {
        // Save the current node clicked in the memory.
        this.SaveNodeAccess(currentNode);
        // Folding and hiding rows uses currentNodeDepth, which OnIconClicked sets before base
        // handling reaches this method.
        UpdateHierarchyDepthMenuObjects();

        // Passing 0 selects maxNodeDepthRange as the depth range.
        this.DisplayNodes(nodeUpdated.representedMenuNode, 0);

        base.UpdateNodesFromIconClick(nodeUpdated);
    }

    /// <summary>
    /// Save node accessed by the user.
    /// </summary>
    public override void SaveNodeAccess(HierarchyNode nodeAccessed)
    {
        base.SaveNodeAccess(nodeAccessed);
    }

    /// <summary>
    /// Update the icons presented in the application from the texture map given. 
    /// This ways of manipulating textures in this template is used for the images received from mid resolution and high resolution APIs.
    /// </summary>
    public override void UpdateIconTextures(Dictionary<HierarchyNode, Texture> updateData)
    {
        base.UpdateIconTextures(updateData);
    }

    /// <summary>
    /// Perform node click action for the icon received.
    /// </summary>
    /// <param name="menuNodeBase"></param>
    protected override void OnIconClicked(MenuIconBase menuNodeBase)
    {
        // The clicked node's children appear one level below it, so the current depth is the node
        // depth plus one.
        this.currentNodeDepth = (ushort)(menuNodeBase.representedMenuNode.data.depth + 1);
        // The range must be updated before base handling, which may decide the template from it.
        UpdateTemplateRange(menuNodeBase.representedMenuNode);

        base.OnIconClicked(menuNodeBase);

        // En este punto, ya se actualizaron los nodos solicitados dependiendo del nivel requerido del nodo clickeado con menuNodeBase.representedMenuNode.
    }

    /// <summary>
    /// Check if node depth is bigger than MaxNodeDepthRange.
    /// </summary>
    /// <returns></returns>
    protected override bool CheckNodeDepth(ushort nodeClickedDepth)
    {
        return base.CheckNodeDepth(nodeClickedDepth);
    }

    /// <summary>
    /// Method called from Back button in canvas.
    /// </summary>
    public void OnBackButtonClick()
    {
        if (AppController.instance != null)
        {
            AppController.instance.GoLocationUp();
        }
    }

    private void UpdateHierarchyDepthMenuObjects()
    {
        for (int i = 0; i < hierarchyDepthMenuObjectList.Count; i++)
        {
            // Rows above the clicked level fold only when foldMenusOnClick is set; the clicked
            // level's own row is left as it is.
            if (hierarchyDepthMenuObjectList[i].depth < (int)currentNodeDepth) 
            {
                // Node depth clicked is smaller than this level. Hide this depth object.
                if (this.foldMenusOnClick)
                {
                    hierarchyDepthMenuObjectList[i].ShowNodesArea(false);
                }
            }
            else if (hierarchyDepthMenuObjectList[i].depth == (int)currentNodeDepth)
            {

            }
            else
            {
                // Node depth clicked is bigger's than this level. Graphically remove this depth.
                hierarchyDepthMenuObjectList[i].Show(false, !this.smoothTransactions);
            }
        }
    }

    /// <summary>
    /// Actualiza el rango de nodos a mostrar en este template apoyado en la informacion que lee de un nodo padre solicitado, obteniendo los
    /// valores "TemplateName" y "MaxNodeDepthLevel".
    /// </summary>
    private void UpdateTemplateRange(HierarchyNode nodeClicked)
    {
        // Same split as DisplayNodes: app levels, then the package level at max depth plus one,
        // then package-internal levels.
        var appMaxDepth = HierarchyManager.instance.appDescriptionMap.GetMaxDepth();
        // This is a branch that includes both channel folders and channel's nodes
        if (currentNodeDepth <= appMaxDepth + 1)
        {
            // Navigation back to app or package levels restores the range saved in Initialize.
            associatedNodeDepthRange = initialAssociatedNodeDepthRange != null ? (ushort[])initialAssociatedNodeDepthRange.Clone() : null;
        }
        // This is a package child branch
        else if (appMaxDepth + 2 == currentNodeDepth)
        {
            var fullStop = false;

            // Walks the package levels from the current depth, stopping at the first level that
            // names a different template, or any template when ignoreFold is off.
            for (var i = (int)currentNodeDepth; i <= nodeClicked.description.packageDescriptionMap.GetMaxDepth(); i++)
            {
                if (!string.IsNullOrEmpty(nodeClicked.description.packageDescriptionMap.Get(i).menuTemplateName))
                {
                    // With ignoreFold on, a level naming this template does not end the range.
                    if (!ignoreFold || ignoreFold && nodeClicked.description.packageDescriptionMap.Get(i).menuTemplateName != DefaultMenuTemplate.templateName)
                    {
                        fullStop = true;
                        // Writes into the shared array; this throws if associatedNodeDepthRange is
                        // null or has fewer than two elements.
                        this.associatedNodeDepthRange[1] = (ushort)i;
                        break;
                    }
                }

                // Runs inside the loop, so until a stop is found the upper bound is reset to the
                // package's max depth each pass.
                if (!fullStop)
                {
                    this.associatedNodeDepthRange[1] = (ushort)nodeClicked.description.packageDescriptionMap.GetMaxDepth();
                }
            }
        }

        return;
    }

    private void Start()
    {
        // Creates an EventSystem only when the scene has none, so the icon buttons still receive
        // input.
        if (FindObjectOfType<EventSystem>() == null)
        {
            var go = new GameObject("EventSystem");
            go.AddComponent<EventSystem>();
            go.AddComponent<StandaloneInputModule>();
            go.AddComponent<TouchInputModule>();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribes so the download manager does not call back into a destroyed template.
        if(callbackSet)
        {
            AppController.instance.downloadManager.OnPackagesPrepared -= UpdateNodesCallback;
            callbackSet = false;
        }
    }
}
