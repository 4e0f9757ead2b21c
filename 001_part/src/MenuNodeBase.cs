using UnityEngine;

/// <summary>
/// General node type definition, will hold all necessary information
/// which will be used by scene specific, menu construction scripts
/// </summary>
public class MenuNodeBase
{
    /// <summary>
    /// The name of the node
    /// </summary>
    /// <value>Node name</value>
    public string name;
    /// <summary>
    /// The description containing small piece of information
    /// like subtitles or extra information about the node
    /// </summary>
    /// <value>Brief description of the node</value>
    public string description;
    /// <summary>
    /// The unique hierarchy level of the node
    /// </summary>
    /// <value>Nodes hierarchy depth</value>
    public ushort depth;
    /// <summary>
    /// The texture for small icons (256x256)
    /// </summary>
    /// <value>Texture256 reference</value>
    public Texture texture256;
    /// <summary>
    /// Texture for list navigation icons (64x64)
    /// </summary>
    /// <value>Texture64 reference</value>
    public Texture texture64;
    /// <summary>
    /// Whether the node is selectable or not
    /// </summary>
    /// <value>Node level availabilit</value>
    public bool isSelectable;
    // whether was this node hidden naturally by the application or stablished by req
    /// <summary>
    /// Whether this should be visible to the user or not
    /// </summary>
    /// <value>Node hiding status</value>
    public bool isHidden;

    /// <summary>
    /// Link for any other node object external to the runtime
    /// </summary>
    /// <value>Any node like object reference</value>
    public Object externalNode;

    /// <summary>
    /// Initializes a new instance of the <see cref="MenuNodeBase"/> class.
    /// </summary>
    /// <param name="_name">The name of the node</param>
    /// <param name="_description">The description containing small piece of information
    /// like subtitles or extra information about the node</param>
    /// <param name="_depth">The unique hierarchy level of the node</param>
    /// <param name="_texture256">The texture for small icons (256x256)</param>
    /// <param name="_texture64">Texture for list navigation icons (64x64)</param>
    /// <param name="_isSelectable">Whether the node is selectable or not</param>
    /// <param name="_isHidden">Whether this should be visible to the user or not</param>
    /// <param name="_externalNode">Link for any other node object external to the runtime</param>
    public MenuNodeBase(string _name, string _description, ushort _depth, Texture _texture256, Texture _texture64, bool _isSelectable, bool _isHidden, Object _externalNode)
    {
        // Textures and the external link are stored by reference; the node does not own them.
        this.name = _name;
        this.description = _description;
        this.depth = _depth;
        this.texture256 = _texture256;
        this.texture64 = _texture64;
        this.isSelectable = _isSelectable;
        this.isHidden = _isHidden;
        this.externalNode = _externalNode;
    }

    /// <summary>
    /// Gets an array of the nodes hierarchically upper to the current node
    /// </summary>
    /// <returns>The upper menu nodes.</returns>
    public virtual MenuNodeBase[] GetUpperMenuNodes()
    {
        // The base node has no links, so callers have to handle null; LinkedMenuNode returns
        // arrays instead.
        return null;
    }
    /// <summary>
    /// Gets an array of the nodes hierarchically lower to the current node
    /// </summary>
    /// <returns>The lower menu nodes.</returns>
    public virtual MenuNodeBase[] GetLowerMenuNodes()
    {
        // Null, not an empty array, is the base result for lower nodes as well.
        return null;
    }
}
