/*
 * Generic tree node holding one value and a list of children; AddChild appends a child and returns
 * it for chaining.
 */
using System.Collections.Generic;

public class TreeNode<T>
{
    public List<TreeNode<T>> children;
    public T info;

    public TreeNode()
    {
        children = new List<TreeNode<T>>();
    }

    public TreeNode( T item ) : this()
    {
        info = item;
    }

    public TreeNode<T> AddChild( TreeNode<T> itemNode )
    {
        children.Add( itemNode );
        return itemNode;
    }
}
