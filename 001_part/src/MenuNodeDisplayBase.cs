using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Menu node based class. Each class that inherits from this script will
/// be in charge of displaying and handling user interaction with a range of
/// hierarchy levels from node translation criteria and the return of general icon click
/// as main interaction action; The icons will not handle the node details and therefore will
/// be work as the templates responsibilities whilst the template takes the responsibility to 
/// open the asset or perform the whatever the icon require from user clicking it.
/// </summary>
public class MenuNodeDisplayBase : MonoBehaviour
{
    /// <summary>
    /// The current hierarchy node depth
    /// </summary>
    [HideInInspector]
    public ushort currentNodeDepth;
    /// <summary>
    /// The maximum depth the temaplate will display in general, being set from
    /// incoming hierarchy references through the hierarchy manager, if its the controlling
    /// template, then it will be the biggest depth of the given node, otherwise it should be
    /// the limit range the menu manager is giving the template, and will not display more than
    /// that even if request for data is above.
    /// </summary>
    public ushort maxNodeDepthRange;
    /// <summary>
    /// Associated icons Prefabs as an array to be set via inspector; the template should do this
    /// automatically, but I let it stay in case, this have to be hard coded somehow
    /// and I like the inspector,even the icons do have exclusivity next to the currentDepth, 
    /// the same algoritm should read all the possible depht descendents with what there is.
    /// </summary>
    public MenuIconBase[] menuIconPrefab;
    /// <summary>
    /// The current node the template is based on
    /// </summary>
    public HierarchyNode currentNode;
    /// <summary>
    /// (not in use)The icon interaction history.
    /// </summary>
    public Stack<HierarchyNode> iconInteractionHistory = new Stack<HierarchyNode>();
    /// <summary>
    /// The current associated node to the template; <seealso cref="MenuIconBase"/>
    /// </summary>
    protected List<MenuIconBase> menuIcons = new List<MenuIconBase>();

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public virtual void Initialize()
    {}

    /// <summary>
    /// Get's the node depth range the template should display at the wun, will always
    /// be used as parent and displaying children, the hierarchy naturalness avoids returing
    /// to the template creator, but the template will have to ask for parents when needs to create
    /// it, which is the case for a Hierarchy[][] mechanic.
    /// </summary>
    /// <param name="parentNode">Parent node in the given hierarchy depth.</param>
    /// <param name="_maxNodeDepthRange">The maximum node depth range.</param>
    public virtual void DisplayNodes(HierarchyNode parentNode, ushort _maxNodeDepthRange)
    {
        // The base only records these; subclasses do the actual layout.
        this.currentNode = parentNode;
        this.maxNodeDepthRange = _maxNodeDepthRange;
    }

    /// <summary>
    /// Updates from a node click at icon level.
    /// </summary>
    /// <param name="nodeUpdated">Node updated.</param>
    public virtual void UpdateNodesFromIconClick(MenuIconBase nodeUpdated)
    { }

    /// <summary>
    /// Updates the nodes; this should also be in charge of storing history per hierarchy icon
    /// clicked.
    /// </summary>
    public virtual void UpdateNodes()
    {}

    /// <summary>
    /// Saves the node accesse before a node change; storing history and being able to go
    /// back by replaying the nodes backwards; maybe there is an 
    /// error but without a controller it won't properly click the Should ask for OnICon
    /// click method to re adjust itself like Scroll back.
    /// </summary>
    /// <param name="nodeAccessed">Node accessed.</param>
    public virtual void SaveNodeAccess(HierarchyNode nodeAccessed)
    {
        // Pushing adds history without any limit, and nothing shown here ever pops it.
        this.iconInteractionHistory.Push(nodeAccessed);
    }

    /// <summary>
    /// Updates the icon textures. Given a Dictionary with the node as key and the texture 
    /// as data. Those will be the ones to be replaces if the current node exists within the current template
    /// and its range.
    /// Can be override if using more data to know which node updated, hierarchy node key or not.
    /// </summary>
    /// <param name="updateData">Update data.</param>
    public virtual void UpdateIconTextures(Dictionary<HierarchyNode, Texture> updateData)
    {
        foreach(KeyValuePair<HierarchyNode,Texture> kvp in updateData)
        {
            // Only nodes at the depth on screen are applied; textures for other depths are
            // ignored.
            if(kvp.Key.data.depth == currentNodeDepth && 
                this.menuIcons.Any(x=>x.representedMenuNode.uri[0] == kvp.Key.uri[0]))
            {
                // Matching is by first uri, and only the first icon with that uri is updated.
                this.menuIcons.Where(x=>x.representedMenuNode.uri[0] == kvp.Key.uri[0]).First().currentTexture = kvp.Value;
            }
        }
    }

    /// <summary>
    /// Raises the call when the template is being destroyed; As a hope it will remove
    /// the references and callback peristence 
    /// </summary>
    public virtual void OnDestroy(){}
}
