using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// List menu that shows the children of one hierarchy node and, at the package depth, extra icons
/// for packages that can be downloaded but are not yet part of the tree.
/// </summary>
public class SimpleListMenuTemplate : MenuTemplateBase
{
  public static readonly string templateName = "SimpleListMenuTemplate";

  public ScrollRect nodesScrollRect;
  public RectTransform scrollableArea;
  public bool smoothTransactions = true;
  public Text hierarchyDepthNameText;

  private bool callbackSet;

  List<MenuIconBase> downloadIcon = new List<MenuIconBase>();

  // |------------------------ Initialization ---------------------------|
  #region Initialization
  public override void Initialize()
  {

    base.Initialize();
  }
  #endregion

  // |-----------------------------Node Display----------------------------|
  #region Node Display

  public override void DisplayNodes(HierarchyNode parentNode, ushort _maxNodeDepthRange)
  {   
    // remove downloadicon of this page
    for (int i = 0; i < downloadIcon.Count; i++)
    {
      // Icons with a download still running are kept so their progress survives a redraw. RemoveAt
      // plus i-- keeps the index on the element that shifted down.
      if(!((SimpleListNodeIcon)downloadIcon[i]).downloadInProgress)
      {
        Destroy(downloadIcon[i].gameObject); 
        downloadIcon.RemoveAt(i);
        i--;       
      }
    }
    // The passed range is always overwritten here, so callers' values are ignored. With
    // currentNodeDepth 2 the range becomes 3.
    _maxNodeDepthRange = (ushort)(currentNodeDepth + 1 );

    ushort calculatedDepthRange = 0;

    // This can only be zero when currentNodeDepth + 1 wraps past ushort.MaxValue.
    if (_maxNodeDepthRange == 0)
    {
      calculatedDepthRange = maxNodeDepthRange;
    }
    else
    {
      calculatedDepthRange = _maxNodeDepthRange;
    }

    // Only menuIconPrefab[0] is used below, so at least one prefab must be assigned.
    if (menuIconPrefab.Length <= 0)
    {
      UnifyDebugger.LogError("No MenuIconPrefab associated in the DefaultMenuTemplate.");
      return;
    }
    base.DisplayNodes(parentNode, calculatedDepthRange);

    MenuIconBase newMenuIcon = null;


    HierarchyNode parentNodeRequested = parentNode;

    int depthRequested = parentNodeRequested.description.depth + 1;

    // MaxDepth mantida antes das alterações realizadas de modo à manter a depth visual
    int appMaxDepthN = HierarchyManager.instance.appDescriptionMap.GetMaxDepth();

    // Package depth is one level below the deepest app level. With an app max depth of 3, children
    // at depth 4 are packages.
    bool isPackageDepth = (appMaxDepthN + 1) == depthRequested;

    // This is a copy, so removing prefixes below does not touch the download manager's list.
    List<string> availableDownload = AppController.instance.downloadManager.GetDownloadPackageList().ToList();

    if (depthRequested <= appMaxDepthN)
    {
      // Depths within the app map take their title from the app description. Deeper levels are
      // titled from the parent's package description map.
      hierarchyDepthNameText.text = TextManager.GetText(HierarchyManager.instance.appDescriptionMap.Get(depthRequested).name);
    }
    else if ((appMaxDepthN + 1) == depthRequested) // add download prefix
    {
      hierarchyDepthNameText.text = TextManager.GetText("Package");
    }
    else
    {
      hierarchyDepthNameText.text = TextManager.GetText(parentNode.description.packageDescriptionMap.Get(depthRequested).name);
    }

    // Skips children whose first uri entry already has an icon, so repeated redraws do not
    // duplicate icons.
    foreach (HierarchyNode menuNode in HierarchyManager.instance.nodeTree.GetChildNodes(parentNode).Where(x => !menuIcons.Any(u => u.representedMenuNode.uri[0] == x.uri[0])))
    {
      newMenuIcon = Instantiate(menuIconPrefab[0]);

      newMenuIcon.representedMenuNode = menuNode;
      
      newMenuIcon.DrawIcon();

      // Se for a última profundidade da hierarquia (ex: objetos 3d) e este no da hierarquia possuir um prefixo que esteja em download, permite clicar no nó para verificar o conteúdo do pacote
      if (isPackageDepth && !string.IsNullOrEmpty(menuNode.data.prefix) &&
        availableDownload.Any(x => x == menuNode.data.prefix))
      {
        // Check if the package has performed at least one update since the last save of the Package History
        if(AppController.instance.downloadManager.PackageHasUpdates(menuNode.data.prefix))
          newMenuIcon.PrepareDownload();
      }

      // Se este nó do menu for disponível para download, removê-lo da lista de nós que ainda não forma adicionados ao menu
      if (!string.IsNullOrEmpty(menuNode.data.prefix) && availableDownload.Any(x => x == menuNode.data.prefix))
      {
        // Whatever prefixes are left after this loop have no node in the tree and get a
        // download-only icon below.
        availableDownload.Remove(menuNode.data.prefix);
      }

      newMenuIcon.transform.SetParent(scrollableArea.transform, false);
      
        menuIcons.Add(newMenuIcon);
      
    }

    // Criar ícone de disponibilização de download para pacotes que ainda não foram baixados
    if (isPackageDepth)
    {
      foreach (string prefix in availableDownload)
      {
        // An icon kept from a previous redraw already represents this prefix.
        if (downloadIcon.Any(d => d.downloadComponent.packagePrefix == prefix))
          continue;

         // Download-only icons have no representedMenuNode. PrepareDownload then titles them by
         // prefix.
         newMenuIcon = Instantiate(menuIconPrefab[0]);

        newMenuIcon.downloadComponent.packagePrefix = prefix;
        
        newMenuIcon.transform.SetParent(scrollableArea.transform, false);

        newMenuIcon.PrepareDownload();

        // If the package dont have content to update, disable it
        if (!AppController.instance.downloadManager.PackageHasUpdates(prefix))
        {
          // Packages without updates stay in downloadIcon while hidden, so the next redraw can
          // destroy them.
          newMenuIcon.gameObject.SetActive(false);
        }

          // add downloadIcon on list
        downloadIcon.Add(newMenuIcon);
      }
    }
    nodesScrollRect.horizontalNormalizedPosition = 0;

    // Subscribes once. The handler unsubscribes after its first call, so only one redraw follows
    // each DisplayNodes that set it.
    if (!callbackSet)
    {
      AppController.instance.downloadManager.OnPackagesPrepared += UpdateNodesCallback;
      callbackSet = true;
    }
  }

  /// <summary>
  /// Redraws once the download manager has prepared packages, so the update state is refreshed.
  /// </summary>
  private void UpdateNodesCallback(object sender, EventArgs e)
  {
    UpdateNodes();

    if (callbackSet)
    {
      // UpdateNodes calls DisplayNodes, which subscribed again while callbackSet was true. This
      // resets the flag so the next DisplayNodes can subscribe.
      AppController.instance.downloadManager.OnPackagesPrepared -= UpdateNodesCallback;
      callbackSet = false;
    }
  }

  public override void UpdateNodes()
  {
    DisplayNodes(currentNode, maxNodeDepthRange);
    base.UpdateNodes();
  }

  public override void UpdateNodesFromIconClick(MenuIconBase nodeUpdated)
  {
    // The current node is saved before currentNode changes to the clicked node.
    SaveNodeAccess(currentNode);
    DisplayNodes(nodeUpdated.representedMenuNode, 0);
   base.UpdateNodesFromIconClick(nodeUpdated);
  }

  public override void SaveNodeAccess(HierarchyNode nodeAccessed)
  {
    base.SaveNodeAccess(nodeAccessed);
  }

  #endregion

  // |------------------------------ Callbacks ------------------------------|
  #region Callbacks
  protected override void OnIconClicked(MenuIconBase menuNodeBase)
  {
    // Must be set before base handling, which is expected to lead to DisplayNodes. That reads
    // currentNodeDepth to derive the depth range.
    currentNodeDepth = (ushort)(menuNodeBase.representedMenuNode.data.depth + 1);
    base.OnIconClicked(menuNodeBase);
  }
  #endregion

  // |-----------------------------User inputs-----------------------------|
  #region User inputs
  protected override bool CheckNodeDepth(ushort nodeClickedDepth)
  {
    return base.CheckNodeDepth(nodeClickedDepth);
  }

  public void OnBackButtonClick()
  {
    if (AppController.instance != null)
    {
      AppController.instance.GoLocationUp();
    }
  }
  #endregion

  // |------------------------------- Events --------------------------------|
  #region Events

  private void Start()
  {
    // Touchscript do not need a instance in the scene
    if(FindObjectOfType<EventSystem>() == null)
    {
      // Creates an EventSystem only when none exists, so uGUI buttons receive input.
      GameObject touchScriptInputModule = new GameObject("EventSystem", typeof(EventSystem));
      touchScriptInputModule.AddComponent<StandaloneInputModule>();
      touchScriptInputModule.AddComponent<TouchInputModule>(); // INFO: disable this if you are using TouchScript
    }   
  }
  public override void OnDestroy()
  {
    base.OnDestroy();
    // Unsubscribes so the download manager does not call into a destroyed menu.
    if (callbackSet)
    {
      AppController.instance.downloadManager.OnPackagesPrepared -= UpdateNodesCallback;
      callbackSet = false;
    }
  }

  #endregion
}
