using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A linked menu node is an especial type of node that inherites from MenuNode base,
/// in that are stores to lists, one of upper and one os lower nodes related to the 
/// current one, except the very first upper node containing this node, in conjunction
/// with the SCDScriptableObject is the main class used to construct the navigation 
/// menu for the user
/// </summary>
public class LinkedMenuNode : MenuNodeBase 
{
    /// <summary>
    /// Storage of all nodes hierarchically upper to the current node excluding the 
    /// first one of upper hierarchy containing this node
    /// </summary>
    /// <value>Storage of all upper level nodes</value>
    public List<MenuNodeBase> upperNodes = new List<MenuNodeBase>();
    /// <summary>
    /// Storage of all nodes hierarchically lower to the current one
    /// </summary>
    /// <value>Storage of all lower level nodes</value>
    public List<MenuNodeBase> lowerNodes = new List<MenuNodeBase>();
    
    /// <summary>
    /// Initializes a new instance of the <see cref="LinkedMenuNode"/> class.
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
    public LinkedMenuNode(string _name, string _description, ushort _depth, Texture _texture256, Texture _texture64, bool _isSelectable, bool _isHidden, Object _externalNode) : 
        base( _name, _description, _depth, _texture256, _texture64, _isSelectable, _isHidden, _externalNode){}
   
    /// <summary>
    /// Gets an array of the nodes hierarchically lower to the current node
    /// </summary>
    /// <returns>The lower menu nodes.</returns>
    public override MenuNodeBase[] GetLowerMenuNodes()
    {
        // ToArray returns a copy, so callers can reorder or drop entries in the result without
        // changing this node's lowerNodes list.
        return lowerNodes.ToArray();
    }
    /// <summary>
    /// Gets an array of the nodes hierarchically upper to the current node
    /// </summary>
    /// <returns>The upper menu nodes.</returns>
    public override MenuNodeBase[] GetUpperMenuNodes()
    {
        // A copy is returned, so changes to the array never reach upperNodes; an empty list yields
        // an empty array, not null as the base class returns.
        return upperNodes.ToArray();
    }
}
