using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// <para><b>Menu manager.</b> The menu manager script is responsible to create and delete menu templates
/// as needed and respond to hierarchy information regarding the nodes that need to be listed
/// within hierarchy dependent menus.</para>
/// 
/// <para>The <see cref="MenuManager"/> class uses Unitys singleton pattern but it's not a 
/// MonoBehaviour based class. The <see cref="instance"/> static attribute access provides a 
/// way to easily get access to the <see cref="MenuManager"/> but it needs to be call by
/// already initialized MonoBehaviour objects (cannot be called by other static classes).</para>
/// 
/// <para>Currently the menu managers is responsible of building the menus with two steps: structure
/// the current scenes access per depth based storage. In simple terms, each MenuTemplate GameObject
/// is only responsible of displaying a range of hierarchy depths, so the menu manager is charged with
/// the calling of each template and structure location for each template based on the current 
/// location given during the Show and LoadExtraStructure calls. The second step is in charge of
/// obtaining the images and associating them to the current node associated to each icon within a 
/// menu template.</para>
/// </summary>
public class MenuManager : MonoBehaviour
{
    #region TEST DATA
    /// <summary>
    /// Only read by the fake texture coroutine; textures are paired with request nodes by index.
    /// </summary>
    public Texture[] fakeBundleTextures;
    public bool displayTestInterface;
    #endregion
    #region STATIC ATTRIBUTES
    /// <summary>
    /// The manager instance to be accessed via singleton private reference.
    /// </summary>
    private static MenuManager _instance;
    #endregion
    #region ATTRIBUTES DEFINITION
    /// <summary>
    /// Reference to the current Template GameObject; <seealso cref="MenuTemplateBase"/>
    /// </summary>
    public MenuTemplateBase currentTemplate;
    /// <summary>
    /// The scene name of the current MenuTemplate SCD that has been loaded and instantiated.
    /// </summary>
    public string currentTemplateSceneName = string.Empty;
    #endregion
    #region CLASS PROPERTIES
    //readonly in C# references only to read only attributes, use const friom constant
    public static readonly string MenuManagerName = "MenuManager";
    public static readonly string DefaultTemplateName = "DefaultMenuTemplate";

    /// <summary>
    /// Callback delivering a set of named images.
    /// </summary>
    public delegate void ProcessImagesCallback(Dictionary<string, Texture> images);

    #region PRIVATE
    /// <summary>
    /// Maps the depth where a template starts to the template scene name; each depth owns at most
    /// one template, and the next key above ends its range.
    /// </summary>
    protected Dictionary<ushort,string> nodeDepthToTemplate = new Dictionary<ushort, string>();
    /// <summary>
    /// The current template depth, still needs more test since it force a hierarchy range from
    /// root to the depth key stablished in the dictionary. The current use gives hast priorty
    /// tho who has a full key reference WITHIN the current template.
    /// </summary>
    protected ushort currentTemplateDepth;
    /// <summary>
    /// Current template depth range
    /// </summary>
    protected ushort[] currentTemplateRange = new ushort[2];
    /// <summary>
    /// The current node for the current template call, should be initialized with a valid
    /// hierarchy position, maybe an API call is requited to correctly initialize.
    /// Otherwise a null node would be rquired for all empty startup templates.
    /// </summary>
    protected HierarchyNode currentNode;
    /// <summary>
    /// Control variable that notifies if the current menu system is currently trying to 
    /// load the designed template, it might not be the corresponding one.
    /// </summary>
    protected bool isLoadingMenuTemplate;
    #endregion
    #endregion
    #region EDITOR AND TEST INTERFACE
    /// <summary>
    /// Called for rendering and handling GUI events.
    /// This function can be called multiple times per frame (one call per event).
    /// </summary>
    private void OnGUI()
    {
        if(displayTestInterface)
        {
            if (GUILayout.Button("Simulate Runtime - App"))
            {
                // Rebuilding from the app map clears every depth mapping first, so this test
                // button always starts from a clean template table.
                this.LoadHierarchyStructure(HierarchyManager.instance.appDescriptionMap);
                HierarchyNode[] rootChildren = HierarchyManager.instance.nodeTree.GetChildNodes(null);
                if(rootChildren.Length>0)
                {
                    // The existing template is destroyed first so the template loaded by LoadMenu
                    // is the only one answering the init callback.
                    this.UnloadCurrentMenuTemplate();
                    this.LoadMenu(null);
                }
                else
                    UnifyDebugger.LogError(TextManager.GetText("No hierarchy settup found to run template test."));
            }
        }
    }
    #endregion

    #region METHODS DEFINITION
    /// <summary>
    /// Gets the menu managers instance, if no instance, it will create one and return it, 
    /// this can be called without the subjection of hierarchy state
    /// </summary>
    /// <value>The instance of the manager.</value>
    public static MenuManager instance
    {
        get
        {
            // Lazy creation puts the manager on the AppController object when there is one, so it
            // shares that object's lifetime; otherwise it gets its own object.
            if(_instance == null)
            {
                if (AppController.instance != null)
                    _instance = AppController.instance.gameObject.AddComponent<MenuManager>();
                else
                {
                    GameObject go = new GameObject(MenuManagerName);
                    _instance = go.AddComponent<MenuManager>();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// This method servers for two possible scenarios, initial load and a change of location,
    /// given the situation, it will look for the first template menu description and update the
    /// setup for runtime location initialization, if this method is simply used for location 
    /// change, the current structure will change, either by deletion of what is not longer valid
    /// or addition of what was not valid in the first structure.
    /// </summary>
    /// <param name="referenceNodeMap">Reference node map.</param>
    public void LoadHierarchyStructure(NodeDescriptionMap referenceNodeMap)
    {
        // The +1 gives the first depth beyond the app tree, where package content starts; with an
        // app max depth of 3, package depths start at 4.
        ushort AppHierarchyMaxDepth = (ushort)(HierarchyManager.instance.appDescriptionMap.GetMaxDepth() + 1);//need for range and type comparission
        // Having any App-type entry marks a full reload, so every old depth mapping is dropped
        // before the new ones are added.
        if(referenceNodeMap.Get(x=>x.Value.type == HierarchyNodeDescription.NodeType.App).Length>0)
        {//the data given is the app data, meaning this is the initial template for the entire hierarchy.
            nodeDepthToTemplate.Clear();
            // The package template is keyed at the first depth past the app tree, so package
            // levels get that template unless a deeper key overrides it.
            if (!string.IsNullOrEmpty(referenceNodeMap.packageMenuTemplateName))
            {
                this.SetTemplateToDepth(AppHierarchyMaxDepth, referenceNodeMap.packageMenuTemplateName);
            }
        }
        else
        {//the data given was the location change call, meaning hierarchy space change
            //so it will update the current structure
            //1st clean everything lower than the node depth
            ushort[] linqCleanStructure = nodeDepthToTemplate.Select(x => x.Key).Where(y => y>AppHierarchyMaxDepth).ToArray();
            // Only depths beyond the app tree are removed, so app-level templates survive a change
            // of location into another package.
            for(ushort j=0; j<linqCleanStructure.Length; j++){
                nodeDepthToTemplate.Remove(linqCleanStructure[j]);
            }
        }

        //then process every descripted hirearchy depht calling in case it has a full key value set
        foreach(HierarchyNodeDescription nodeDescription in referenceNodeMap.Get(x=>true))
        {
            if(!string.IsNullOrEmpty(nodeDescription.menuTemplateName))
            {
                // A depth already mapped here means the earlier cleanup did not remove it; the
                // first template set for that depth is kept and the new one is ignored.
                if(!nodeDepthToTemplate.ContainsKey((ushort)nodeDescription.depth))
                {
                    this.SetTemplateToDepth((ushort)nodeDescription.depth, nodeDescription.menuTemplateName);
                }
                else
                    UnifyDebugger.LogError("Depth menu template reference was not properly reset.");
            }
        }
    }
    /// <summary>
    /// Sets the depth to a determined template scene association. This method will be dealing
    /// with hierarchy location.
    /// </summary>
    /// <param name="depth">Depth.</param>
    /// <param name="template">Template.</param>
    public void SetTemplateToDepth(ushort depth, string template)
    {
        // Overwrites an existing mapping, unlike the guarded add in LoadHierarchyStructure.
        if(nodeDepthToTemplate.ContainsKey(depth))
            nodeDepthToTemplate[depth] = template;
        else nodeDepthToTemplate.Add(depth, template);
    }

    /// <summary>
    /// Awake is used to initialize any variables or game state before the game starts.
    /// Awake is called only once during the lifetime of the script instance.
    /// Awake is always called before any Start functions.
    /// This allows you to order initialization of scripts.
    /// </summary>
    private void Awake()
    {
        //JUST AN SINGLETON ADVICE:
        _instance = this;
    }
    /// <summary>
    /// Destroys the current menu template instance. Should be replaced by a renderer
    /// disabling for performance issues.
    /// </summary>
    public void UnloadCurrentMenuTemplate()
    {
        // Destroy only takes effect at the end of the frame, so the reference is cleared at once
        // to stop further use of a dying template.
        if (currentTemplate != null)
        {
            Destroy(currentTemplate.gameObject);
            currentTemplate = null;
        }
    }

    /// <summary>
    /// This is the start of the menu generation. It setups the current location template 
    /// and nodes being displayed.
    /// </summary>
    /// <param name="nodeToLoad">Node to load.</param>
    public void LoadMenu(HierarchyNode nodeToLoad)
    {
        // A null node means the root; the warning is only informational and loading still goes
        // ahead.
        if(nodeToLoad == null)
            UnifyDebugger.LogWarning("Node to be loaded is null.");
        HierarchyNode[] nodeChildren = HierarchyManager.instance.nodeTree.GetChildNodes(nodeToLoad);
        if(nodeChildren.Length<=0)
            UnifyDebugger.LogWarning("Node to be loaded is empty (no children)");

        // currentNode has to be set before the template scene loads, because the template's Awake
        // callback reads it.
        currentNode = nodeToLoad;

        // The flag opens a one-shot window: only the next template that calls back is accepted as
        // the current one.
        this.isLoadingMenuTemplate = true;
        // Children sit one level below the parent, so the root (null, depth 0) shows depth 1.
        this.SetCurrentTemplateByDepth((ushort)((nodeToLoad==null?0:nodeToLoad.data.depth)+1));
    }

    /// <summary>
    /// Callback method for the template initializer, called during awake event
    /// Set's the template to the general manager, give's the big picture hierarchy
    /// node children ranges to initializzze the icons transforms (scene based static configuration)
    /// and the associated range of child depths contentment, so the template can create
    /// a request for the current depth images if needed and assoctiate everything together.
    /// </summary>
	public bool TemplateInitializeCallBack(MenuTemplateBase templateCalling)
    {
        //if a menu template is being loaded
        if(isLoadingMenuTemplate)
        {
            // Cleared before anything else, so a second template waking in the same load is
            // refused instead of replacing this one.
            isLoadingMenuTemplate = false;//off, so templates does not autocall it self
            //save new reference for the new current template
            this.currentTemplate = templateCalling;
            currentTemplate.menuManager = this;//attach myself for callbacks

            // worldPositionStays false keeps the template's scene-authored local layout under the
            // manager.
            this.currentTemplate.transform.SetParent(this.transform,false);

            //cannot set element geometry since it takes no size but postition
            
            currentTemplate.associatedNodeDepthRange[0] = currentTemplateRange[0];
            // The range is copied before Initialize so a template can read its bounds while it
            // sets up.
            currentTemplate.associatedNodeDepthRange[1] = currentTemplateRange[1];

            this.currentTemplate.Initialize();

            // The depth follows the same rule as LoadMenu, parent depth + 1, with 0 used for the
            // root.
            this.currentTemplate.currentNodeDepth = (ushort)((this.currentNode == null?0:this.currentNode.data.depth)+1);
            //starting from the children of the last node

            this.currentTemplate.DisplayNodes(this.currentNode,0);
        }
        else 
        {//if for what so ever reason the current call is unexpected, stop everything, then nothing about the
        //asset bundling of the down-loaded/cached hierarchy elements matters, so nothing will be set.
            UnifyDebugger.LogError("An unexpected templated loaded.");
            // Returning false leaves the caller's test GUI visible, since that result is stored in
            // doNotDisplayTestGUI.
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Gets the texture given a request description. This function will request getting 
    /// the download of the extra-downlodable texture for the given node. The link must be
    /// given to the bundle with the given node access and the way href was stablished.
    /// </summary>
    /// <param name="requestDescription">Request description.</param>
    public void GetAssetAsync(Dictionary<HierarchyNode, string> requestDescription)
    {
        // Requests are grouped by depth because cover bundles are loaded one per depth; three
        // nodes at depth 2 lead to one bundle load.
        IEnumerable<IGrouping<int, KeyValuePair<HierarchyNode, string>>> linqGroupByDepth = 
            requestDescription.GroupBy(x=>x.Key.description.depth,y=>y);
        foreach(IGrouping<int,KeyValuePair<HierarchyNode, string>> group in linqGroupByDepth)
        {
            BundleManager.instance.LoadAssetBundleForCoverImage(group.Key,
                delegate(AssetBundle u){
                    // The group is copied into a dictionary inside the callback so each coroutine
                    // gets only its own depth's nodes.
                    this.StartCoroutine(this.FowardTextures(u, group.AsEnumerable().ToDictionary(y=>y.Key,z=>z.Value)));
                }, true);
        }
    }

    /// <summary>
    /// Limits the current node reached by the template; This should call the APP to go to
    /// an specific website, video or whatever there is left in the node after the last hierarchy
    /// depth (and that does not contain soving pack bundle reference)
    /// </summary>
    /// <param name="nodeReached">The node reached.</param>
    public void LimitNodeReached(HierarchyNode nodeReached)
    {
        // Only the first uri is used; a node with an empty uri list throws here.
        AppController.instance.OpenLocation(nodeReached.uri[0]);
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Sets the current template by depth. This method is supposed to be dealing with 
    /// Range of usage from and to per template and within particular hierarchy depths.
    /// </summary>
    /// <param name="nodeDepth">Depth.</param>
    protected void SetCurrentTemplateByDepth(ushort nodeDepth)
    {
        //calculate the application max depth to evaluate if a template or more is calling 
        //based on it. this will prevent the entire structure to load a package template
        ushort minDepth = nodeDepth;
        ushort maxDepth = nodeDepth;
        
        ushort AppHierarchyMaxDepth = (ushort)(HierarchyManager.instance.appDescriptionMap.GetMaxDepth()+1);// will insert package node as App node in a new level
        // A key only counts if it lies at or below nodeDepth and on the same side of the
        // app/package boundary (Sign(0) is 1, so the package row counts as app side), so app
        // templates never spread into package depths; the package template key at that row also
        // counts for every deeper package depth.
        if(nodeDepthToTemplate.Any(x=>x.Key<=nodeDepth && (x.Key == AppHierarchyMaxDepth || Mathf.Sign(AppHierarchyMaxDepth - x.Key) == Mathf.Sign(AppHierarchyMaxDepth - nodeDepth))))
        {//another template has this hierarchy lock while searching while the other way around
            // The nearest key at or below the depth owns it; with keys 1 and 4, depth 3 is served
            // by the template at 1.
            minDepth = nodeDepthToTemplate.Select(x=>x.Key).Where(y=>y<=nodeDepth).Max();
            
            // The range ends one before the next key up: keys 1 and 4 give the range 1..3.
            if(nodeDepthToTemplate.Any(x=>x.Key>nodeDepth))
                maxDepth = (ushort)(nodeDepthToTemplate.Select(x=>x.Key).Where(y=>y>nodeDepth).Min()-1);
            else maxDepth = (ushort)((currentNode == null || currentNode.description.packageDescriptionMap == null)?AppHierarchyMaxDepth:currentNode.description.packageDescriptionMap.GetMaxDepth());
            //need a set depth maybe with a sign and a magnitude, like a structure template with key 0
            //always will say maxDepthNode and key hirearchy lock for a range, so it whatever is in key 
            //local to the locator menu will prevent hierarchy locking if full key exist
            this.DeployMenuTemplate(nodeDepthToTemplate[minDepth]);
        }
        else
        {
            // Without a template for the depth, the default template shows it.
            UnifyDebugger.Message("Using default menu template.");
            DeployMenuTemplate(DefaultTemplateName);
            
            //default condition
            minDepth = nodeDepth;
            if(nodeDepthToTemplate.Any(x=>x.Key>nodeDepth))
                maxDepth = (ushort)(nodeDepthToTemplate.Select(x=>x.Key).Where(y=>y>nodeDepth).Min()-1);
            else maxDepth = (ushort)((currentNode == null || currentNode.description.packageDescriptionMap == null)?AppHierarchyMaxDepth:currentNode.description.packageDescriptionMap.GetMaxDepth());
        }
        // Stored for TemplateInitializeCallBack, which copies these values into the template once
        // its scene has loaded.
        currentTemplateRange[0] = minDepth;
        currentTemplateRange[1] = maxDepth;
        currentTemplateDepth = minDepth;
    }

    /// <summary>
    /// Deploies the menu template, for now acts as an intermediate to the application call, this
    /// means that menus require a previous application data call 
    /// to happen to get the bundle sources
    /// </summary>
    protected void DeployMenuTemplate(string menuTemplateSceneName)
    {
        if(currentTemplate != null)
            this.UnloadCurrentMenuTemplate();
        currentTemplateSceneName = menuTemplateSceneName;
        
        // The scene loads by name only after its bundle arrives, so the template Awake and the
        // init callback come later.
        BundleManager.instance.LoadAssetBundleForMenuTemplate(menuTemplateSceneName,
            delegate (AssetBundle sceneAssetBundle) { 
                Application.LoadLevel(instance.currentTemplateSceneName);
            }, true);
        
        // With no AppController the manager lives on its own object, and loading the template
        // scene would destroy it without this.
        if(AppController.instance == null)//will not persist if its an App Controller, but this might cause destory-missconfig
            MonoBehaviour.DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Given a set of dictionaries with related node hierarchy metadata and 
    /// the request of file downloads, once an asset bundle is loaded, will ask for all the assets from it,
    /// giving the appropiate textures to the current templates to be managed
    /// Is triggers after the application has ask for download of a data bundle, needing that to be processed,
    /// until then, it's a asynchronous call.
    /// </summary>
    /// <returns>A coroutine, so this is a valid asynchronous code block.</returns>
    /// <param name="textures"> A Unity Asset bundle containing texture assets with given key names.</param>
    /// <param name="nodeList"> A collection (dictionary) of hierarchy nodes with their corresponding request strings</param>
    IEnumerator FowardTextures(AssetBundle textures, Dictionary<HierarchyNode, string> nodeList)
    {
        // If the template was unloaded while the bundle loaded, the textures are dropped.
        if(this.currentTemplate != null)
        {
            Dictionary<HierarchyNode, Texture> nodeToTexture = new Dictionary<HierarchyNode, Texture>();
            MenuTemplateBase requestingTemplate = this.currentTemplate;
            foreach(KeyValuePair<HierarchyNode,string> kvp in nodeList)
            {//yes, you are right, calling one at the time of totally unecesary with unity, but in the hopes
                //bundles has all definded, this is usefull to spot missing resource assets
                AssetBundleRequest request = textures.LoadAssetAsync<Texture>(kvp.Value);
                // Waiting on each asset in turn keeps every texture paired with its node; a
                // missing name gives a null texture.
                yield return request;
                nodeToTexture.Add(kvp.Key, request.asset as Texture);
            }
            if(this.currentTemplate != null && this.currentTemplate == requestingTemplate)
                requestingTemplate.UpdateIconTextures(nodeToTexture);
        }
    }
    /// <summary>
    /// Simulate a server response of texture callback. This method should query a bundle manager with all bundled cached textures
    /// in case the internet is interrupted or network performance is bad, it will feed the given textures to all requests given
    /// and the only updated will be the ones the consumer class will manage via callback delegates. For now is trigerred for tests.
    /// </summary>
    /// <returns>The fake loaded textures like a sneaker boss.</returns>
    /// <param name="requestDescription">A reference collection/dictionary of node requests, this test will use just the nodes.</param>
    IEnumerator GetFakeLoadedTexturesLikeASneakerBoss(Dictionary<HierarchyNode,string> requestDescription)
    {
        Dictionary<HierarchyNode,Texture> nodeToTexture = new Dictionary<HierarchyNode, Texture>();
        HierarchyNode[] nodesList = requestDescription.Select(x=>x.Key).ToArray();

        // Capped by the shorter array so extra nodes get no texture instead of running past the
        // end.
        int maxIteratorLimit = nodesList.Length <= fakeBundleTextures.Length?nodesList.Length:fakeBundleTextures.Length;
        for(int i=0; i<maxIteratorLimit; i++)
        {
            if(!nodeToTexture.ContainsKey(nodesList[i]))
                nodeToTexture.Add(nodesList[i],fakeBundleTextures[i]);
        }
        // A random 1 to 2 second delay stands in for network delay.
        yield return new WaitForSeconds(1f+Random.value);
        currentTemplate.UpdateIconTextures(nodeToTexture);
        yield break;
    }

    #endregion
}
