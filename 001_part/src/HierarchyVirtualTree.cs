using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the tree of virtual nodes of an app from its virtual node files
/// and appends it to the app's node structure.
/// </summary>
public class HierarchyVirtualTree
{
    /// <summary>
    /// Also used by HierarchyTree.CreateNode to name virtual node files, so both must stay in step.
    /// </summary>
    public static readonly string VirtualNodeFileExtension = ".vtn";

    private Dictionary<string, TreeNode<HierarchyNode>> roots;
    NodeDescriptionMap appDescriptionMap;

    public HierarchyVirtualTree(NodeDescriptionMap appDescriptionMap)
    {
        this.roots = new Dictionary<string, TreeNode<HierarchyNode>>();

        this.appDescriptionMap = appDescriptionMap;
    }

    /// <summary>
    /// Builds a new tree of virtual nodes and appends it to the actual node structure
    /// </summary>
    /// <returns>If operation was successful</returns>
    public bool BuildVirtualTree(TreeNode<HierarchyNode> appRoot)
    {
        // Reads the VT folder from disk, which is only done in the editor.
        if (!UnityEngine.Application.isEditor)
        {
            UnifyDebugger.LogError("BuildVirtualTree called while not in editor, ignoring...");
            return false;
        }

        if (appRoot == null
            || appRoot.info == null
            || appRoot.info.data == null)
        {
            UnifyDebugger.Log("BuildVirtualTree received incomplete information about root node");
            return false;
        }

        string appDirectory = appRoot.info.diskPath;
        string virtualDirectory = appDirectory + "VT/";

        if (!Directory.Exists(virtualDirectory))
        {
            return false;
        }

        //Start with the outer nodes (leaves) that represent unique app packages. We need to find all these, check their dependencies from the root node
        string[] virtualPkgFiles = Directory.GetFiles(virtualDirectory, "*" + VirtualNodeFileExtension);

        if (virtualPkgFiles.Length <= 0)
        {
            // An existing but empty VT folder counts as success.
            return true;
        }

        HierarchyNode[] virtualPkgNodes = new HierarchyNode[virtualPkgFiles.Length];
        for (int i=0; i<virtualPkgFiles.Length; i++)
        {
            HierarchyNode node = new HierarchyNode();
            node.treeNode = new TreeNode<HierarchyNode>(node);

            virtualPkgNodes[i] = node;
            node.data = HierarchyNodeData.GetDataFromLevelMetafile(virtualPkgFiles[i]);
            node.description = this.appDescriptionMap.Get(node.data.depth);
            node.isVirtual = true;
        }

        //Order nodes by depth
        var groups = virtualPkgNodes.GroupBy(d => d.data.virtualNodeParents.First() == "root" ? 0 :
                                                   d.data.virtualNodeParents.First().Split('.').Length, d => d);
        var sortedGroups = groups.OrderByDescending(d => d.Key);
        int maxKey = sortedGroups.First().Key;

        // Deepest groups are linked first; each group needs the group exactly one key lower,
        // otherwise First throws.
        while (maxKey >= 0)
        {
            var currentGroup = sortedGroups.First(g => g.Key == maxKey);

            if (maxKey > 0)
            {
                var parentGroup = sortedGroups.First(g => g.Key == maxKey - 1);

                foreach (HierarchyNode node in currentGroup)
                {
                    string parent = node.data.virtualNodeParents.First();
                    int lastIndex = parent.LastIndexOf('.');

                    HierarchyNode parentNode;
                    if (lastIndex != -1)
                    {
                        string parentParent = parent.Remove(lastIndex);
                        string parentPrefix = parent.Substring(lastIndex + 1);

                        // A dotted parent is matched by both its prefix and its own parent path,
                        // so same prefixes under different parents stay distinct.
                        parentNode = parentGroup.FirstOrDefault(n => parentPrefix == n.data.prefix && parentParent == n.data.virtualNodeParents.First());
                    }
                    else
                    {
                        parentNode = parentGroup.FirstOrDefault(n => parent == n.data.prefix);
                    }


                    if (parentNode == null)
                    {
                        UnifyDebugger.LogError("Virtual parent node for: '" + node.data.prefix + "' not found");
                        return false;
                    }
                    else
                    {
                        parentNode.treeNode.AddChild(node.treeNode);
                        node.parent = parentNode;
                    }
                }
            }
            else
            {
                foreach (HierarchyNode node in currentGroup)
                {
                    appRoot.AddChild(node.treeNode);
                    roots[node.data.prefix] = node.treeNode;
                    node.parent = appRoot.info;
                }
            }

            maxKey--;
        }

        return true;
    }

    /// <summary>
    /// Is the virtual node tree empty?
    /// </summary>
    public bool IsEmpty()
    {
        // roots holds the top-level virtual nodes linked by BuildVirtualTree.
        return roots.Count <= 0;
    }
}
