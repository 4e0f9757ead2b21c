using UnityEngine;
using System.Linq;

/// <summary>
/// Manu Template base class
/// Child class of the MenuNodeDisplayBase class, give a base set of methods and 
/// hooks for the construction of templates, and responds by default to icons click
/// events. AFTER THIS, children class could use other call sherarchy, not need the call upwards from 
/// this in their own Update loops (unity), it will by default, given the just stated.
/// </summary>
public class MenuTemplateBase : MenuNodeDisplayBase
{
    /// <summary>
    /// Testing purposes; hides the test GUI once the template was initialized by the manager.
    /// </summary>
    private bool doNotDisplayTestGUI;

    /// <summary>
    /// This only creates the template if the code is valid, buuuuut, the structure should be 
    /// created based on parent menu template, and if it is lower than current depth template;
    /// it should be initialized by hand via prefab creation
    /// </summary>
    public bool displayTestInterface;

    /// <summary>
    /// Set by the manager during the init callback or by the test GUI; null if the template runs on
    /// its own.
    /// </summary>
    [HideInInspector]
    public MenuManager menuManager;

    /// <summary>
    /// The range of node depth this templates is associated to serve.
    /// </summary>
    [HideInInspector]
    public ushort[] associatedNodeDepthRange = new ushort[2];

    /// <summary>
    /// Called for rendering and handling GUI events.
    /// This function can be called multiple times per frame (one call per event).
    /// </summary>
    private void OnGUI()
    {
        // Limited to the editor, so builds never show the simulate button.
        if(displayTestInterface && Application.isEditor)
        {
            if(!this.doNotDisplayTestGUI && GUILayout.Button("Simulate template base"))
            {
                this.menuManager = MenuManager.instance;
                this.menuManager.currentTemplate = this;
        //      The Menu Manager Instance should prepare this now, for example, it should know the valid range it can
        //      support from itself, for example if a package node is beyond, it should get it asap from the issues, and
        //      associate to current template, and if its for another one, it should create/destroy the template
                HierarchyNode[] rootChildren = HierarchyManager.instance.nodeTree.GetChildNodes(null);
                if(rootChildren.Length>0)
                {
                    // Simulates the root view: children of the null root sit at depth 1.
                    currentNodeDepth = 1;
                    this.associatedNodeDepthRange[0] = 1;
                    this.associatedNodeDepthRange[1] = 
                        (ushort)((rootChildren[0].description.packageDescriptionMap == null) ?
                            HierarchyManager.instance.appDescriptionMap.GetMaxDepth()+1:
                            rootChildren[0].description.packageDescriptionMap.GetMaxDepth());
                    
                    // Initialize subscribes to clicks, so pressing this again adds another
                    // handler.
                    this.Initialize();
                    this.DisplayNodes(null,0);
                }
                else
                    UnifyDebugger.LogError(TextManager.GetText("No hierarchy settup found to run template test."));
            }
        }
    }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        // Subscribing here, not in Awake, lets only templates the manager accepted react to
        // clicks.
        MenuIconBase.OnClicked += OnIconClicked;
    }

    /// <summary>
    /// The instance destroyed.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing is required because the static event would otherwise keep calling a
        // destroyed template.
        MenuIconBase.OnClicked -= OnIconClicked;
    }


    /// <summary>
    /// On custom template dertails, the representedMenuNode might be hirearchy based, meaning
    /// a depth definde by respective component, not hierarchy listing
    /// </summary>
    /// <param name="menuNodeBase">Menu node base.</param>
        protected virtual void OnIconClicked(MenuIconBase menuNodeBase)
    {
        // The next depth is checked: when a click would open children past the range, the menu
        // hands over.
        if(this.CheckNodeDepth((ushort)(menuNodeBase.representedMenuNode.data.depth + 1)))
        {
            this.UpdateNodesFromIconClick(menuNodeBase);
        }
        else
        {
            UnifyDebugger.Log("Current template range limit reached");
            if(menuManager!=null)
            {
                // The template is unloaded before the location opens, so it is gone when the app
                // takes over.
                menuManager.UnloadCurrentMenuTemplate();
            }
            else
                Object.Destroy(this.gameObject);

            // This runs only when a manager is set; a template running on its own has no one to
            // hand over to.
            if(menuManager!=null)
                menuManager.LimitNodeReached(menuNodeBase.representedMenuNode);
        }
    }

    /// <summary>
    /// Passes when min &lt;= depth &lt; max; max itself is exclusive, so reaching it counts as past
    /// the range.
    /// </summary>
    protected virtual bool CheckNodeDepth(ushort nodeClickedDepth)
    {
        // Guards against an inspector-resized array, which would otherwise break the indexing
        // below.
        if(associatedNodeDepthRange.Length!=2)
        {
            UnifyDebugger.LogError("Associated Node Depth Ranged is not properly set.");
            return false;
        }
        // With a range of 1..4, depths 1 to 3 pass and depth 4 leads to LimitNodeReached.
        if(nodeClickedDepth<this.associatedNodeDepthRange[0] ||  nodeClickedDepth>= associatedNodeDepthRange[1])
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Translation of the MonoBehaviour method Awake to the MenuManager's 
    /// initializer callbacck method
    /// </summary>
    private void Awake()
    {
        // Templates register as soon as they wake; accepting one also hides its test button.
        doNotDisplayTestGUI = MenuManager.instance.TemplateInitializeCallBack(this);
    }
}
