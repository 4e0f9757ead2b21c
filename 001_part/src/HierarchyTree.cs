using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

/// <summary>
/// Holds a multiple-tree node structure.
/// Allows for parsing of structures, retrieve by URI or node.
/// </summary>
public class HierarchyTree
{
    /// <summary>
    /// Keyed by each root node's prefix, so two apps can never share a prefix; the URI's first
    /// segment is looked up here.
    /// </summary>
    private Dictionary<string, TreeNode<HierarchyNode>> nodeMap; //Application root level nodes

    public HierarchyTree()
    {
        nodeMap = new Dictionary<string, TreeNode<HierarchyNode>>();
    }

    /// <summary>
    /// Gets a node childs. If node is null, root nodes are returned
    /// </summary>
    public HierarchyNode[] GetChildNodes(HierarchyNode node)
    {
        //Global structure case
        if (node == null)
        {
            // Order follows dictionary enumeration, which is not guaranteed to match insertion
            // order.
            return nodeMap.Select(p => p.Value.info).ToArray();
        }

        //Node case, used for a node's children
        return node.treeNode.children.Select(c => c.info).ToArray();
    }

    /// <summary>
    /// Gets a node's childs names
    /// </summary>
    public string[] GetChildNodeNames(HierarchyNode node)
    {
        HierarchyNode[] nodes = GetChildNodes(node);
        // An empty or null name falls back to the prefix, so every entry yields a label even for
        // unnamed nodes.
        return nodes.Select(c => (!string.IsNullOrEmpty(c.data.name)) ? c.data.name : c.data.prefix).ToArray();
    }

	/// <summary>
	/// Get a nodes title. Falls back to prefix.
	/// </summary>
	public string GetNodeDisplayName(HierarchyNode node)
	{
		return (!string.IsNullOrEmpty(node.data.name)) ? node.data.name : node.data.prefix;
	}

    /// <summary>
    /// Adds the [node] as a root node. Returns if operation succeeded.
    /// </summary>
    public bool AddRootNode(TreeNode<HierarchyNode> node)
    {
        // Duplicate prefixes are rejected rather than replaced, so the first registered app keeps
        // its slot.
        string prefix = node.info.data.prefix;

        if (nodeMap.ContainsKey(prefix))
        {
            UnifyDebugger.Log("Trying to add root node with the same prefix: " + prefix);
            return false;
        }

        nodeMap.Add(prefix, node);
        return true;
    }

    /// <summary>
    /// Creates and appends a node to the tree from given URI.
    /// Returns false if folder/URI is not valid
    /// </summary>
    public bool CreateNode(string nodeURI, HierarchyNodeData nodeData, HierarchyNodeDescription description, int depth, bool isVirtual)
    {
        // Separators are normalised before the existence check so "app\\pkg" and "app/pkg/"
        // resolve to the same node as "app/pkg".
        nodeURI = IDEPathUtil.ReplaceBackslashWithForwardSlash(nodeURI);

        // Cut off trailing slash
        nodeURI = IDEPathUtil.RemoveTrailingSlash(nodeURI);

        if (GetNodeByURI(nodeURI) != null)
        {
            UnifyDebugger.LogError("ERROR: Node already exists: " + nodeURI);
            return false;
        }

        string path;
        if (!isVirtual)
        {
            // Check folder existence
            int parentSplitIndex = nodeURI.LastIndexOf("/");

            if (parentSplitIndex != -1)
            {
                // The parent part goes through TranslateURIToDiskPath so hidden levels are dropped
                // from the folder path; only the new node's own prefix is appended raw.
                path = MasterData.BookRootPath + TranslateURIToDiskPath(nodeURI.Remove(parentSplitIndex)) + nodeData.prefix;
            }
            else
            {
                path = MasterData.BookRootPath + nodeData.prefix;
            }

            // Create folder on disk if not hidden and not a virtual node
            if (!description.hidden)
            {
                // An existing folder is treated as a conflict and aborts creation before any
                // metafile is written.
                if (Directory.Exists(path) == false)
                {
                    Directory.CreateDirectory(path);
                }
                else
                {
                    UnifyDebugger.LogError("Trying to create a directory that already exists: " + path);
					return false;
                }
            }
        }
        else
        {
            // Check for app folder existence
            int firstSlashIndex = nodeURI.IndexOf('/');
            // Virtual nodes need a URI containing a slash; with no slash IndexOf returns -1 and
            // Substring throws.
            string appPrefix = nodeURI.Substring(0, firstSlashIndex);
            string virtualFolderPath = MasterData.BookRootPath + appPrefix + "/VT/";

            if (!Directory.Exists(virtualFolderPath))
            {
                Directory.CreateDirectory(virtualFolderPath);
            }

            // Virtual nodes are stored as files named prefix plus the .vtn extension inside the
            // app's VT folder, not as folders.
            path = virtualFolderPath + nodeData.prefix + HierarchyVirtualTree.VirtualNodeFileExtension;
        }

        // Checked before the metafile is written so the "root" parent is persisted with the
        // package data.
        if( description.type == HierarchyNodeDescription.NodeType.Package
           && HierarchyManager.instance.appVirtualTree.IsEmpty())
        {
            //Special case, packages get the root as virtual parent while the virtual tree is empty
            nodeData.virtualNodeParents = new string[] { "root" };
        }

        // The metafile is written whether or not a folder was created, so hidden nodes still get
        // metadata at the computed path.
        HierarchyNodeData.CreateLevelMetafileForNode(path, nodeData, depth);

        // The whole tree is rebuilt from disk, so any HierarchyNode references held by callers are
        // stale after this call.
        HierarchyManager.instance.CreateStructureFromDisk();
        return true;
    }

    /// <summary>
    /// Given an URI, returns its path on disk, leaving out hidden nodes
    /// </summary>
    public string TranslateURIToDiskPath(string uri)
    {
        //Get individual entries
        uri = IDEPathUtil.RemoveStartingSlash(uri);
        uri = IDEPathUtil.RemoveTrailingSlash(uri);
        string[] uriParts = uri.Split('/');

        //Process first element, always the app id
        string diskPath = uriParts[0] + "/";

        //Process the child nodes.
        for (int i = 1; i < uriParts.Length; i++)
        {
            HierarchyNodeDescription description = null;

            // Depths up to the app's max depth are skipped, so app-level segments after the first
            // are never appended to the disk path.
            if (i + 1 <= HierarchyManager.instance.appDescriptionMap.GetMaxDepth())
            {
                continue;
            }

            // The node is looked up with the full URI every iteration, so each depth's description
            // comes from the leaf node's package map.
            HierarchyNode node = GetNodeByURI(uri);
            description = node.description.packageDescriptionMap.Get(i + 1);

            //Append the node to the path only if it's not hidden
            if (description.hidden == false)
            {
                diskPath += uriParts[i] + "/";
            }
        }

        return diskPath;
    }

    /// <summary>
    /// Translates a disk path containing virtual nodes to a valid URI
    /// </summary>
    public string TranslateDiskPathToURI(string diskPath)
    {
        diskPath = IDEPathUtil.ReplaceBackslashWithForwardSlash(diskPath);

        if (diskPath.StartsWith(MasterData.BookRootPath))
        {
            diskPath = diskPath.Remove(0, MasterData.BookRootPath.Length);
        }

        diskPath = IDEPathUtil.RemoveTrailingSlash(diskPath);
        string[] diskPathParts = diskPath.Split('/');

        //First element is always the app id
        string uri = diskPathParts[0] + "/";
        // Assumes the disk path has at least app and package segments; a single-segment path
        // throws here.
        string package = uri + diskPathParts[1];

        HierarchyNodeData packageData = HierarchyNodeData.GetDataFromLevelMetafile(package);
        if (packageData == null)
        {
            return null;
        }

        // First() throws if the package metafile lists no virtual parents.
        string firstElement = packageData.virtualNodeParents.First(); //Get the virtual parents from the metafile
        // For a dotted parent such as "a.b" this gives 3: two virtual levels plus the package
        // level, used to shift depth indices into disk path indices.
        int parentLen = firstElement.Split('.').Length + 1; //Remember package level itself
        bool packageContainsVirtualNodes = firstElement != "root";

        //Do a normal translation until the first virtual element
        //Skip first part of the uri since it's the package
        if (packageContainsVirtualNodes)
        {
            // Virtual parents are dot-separated in metadata and become URI segments, e.g. "a.b"
            // becomes "a/b/".
            uri = uri + firstElement.Replace(".", "/") + "/";
        }

        HierarchyNode node = GetNodeByURI(uri + diskPathParts[1]);

        if (node == null)
        {
            //Something wrong happened, we will return empty URI
            UnifyDebugger.LogError("Disk path contains invalid package: " + diskPath);
            return null;
        }

        int endDepth = node.description.packageDescriptionMap.GetMinDepth();
        int startDepth = node.description.packageDescriptionMap.GetMaxDepth();

        if (!packageContainsVirtualNodes)
        {
            // With no virtual parents the "root" entry counts as one segment, so it is subtracted
            // back out to keep the offset right.
            parentLen--; //Take span element to match depth
        }

        // Iterate from the root of the package until the current element
        for (int i = endDepth; i <= startDepth; i++)
        {
            HierarchyNodeDescription description = node.description.packageDescriptionMap.Get(i);

            if (description.hidden == false)
            {
                // A depth i maps to disk segment i - parentLen because virtual levels have no
                // folders on disk.
                uri = uri + diskPathParts[i - parentLen] + "/"; //Node folder was named this
            }
            else
            {
                HierarchyNode parentNode = HierarchyManager.instance.nodeTree.GetNodeByURI(uri);

                if (parentNode == null)
                {
                    UnifyDebugger.LogError("There was a problem while trying to translate disk path to URI: " + diskPath);
                    // Returns an empty string here but null for an invalid package, so callers
                    // must check both.
                    return string.Empty;
                }

                // A hidden level has no folder, so its URI is taken from the parent's first child;
                // this assumes the hidden level holds exactly one meaningful child.
                HierarchyNode childNode = HierarchyManager.instance.nodeTree.GetChildNodes(parentNode).FirstOrDefault();
                uri = childNode.uri.First() + "/";
            }
        }

        uri = IDEPathUtil.RemoveTrailingSlash(uri);
        return uri;
    }

    /// <summary>
    /// Gets a node by its URI. Returns null if not found
    /// </summary>
    public HierarchyNode GetNodeByURI(string uri)
    {
        // Null, empty and "/" are rejected with an error log; an unknown prefix returns null
        // silently.
        if (string.IsNullOrEmpty(uri) || uri == "/")
        {
            UnifyDebugger.LogError("Trying to get invalid node URI: '" + uri + "'");
            return null;
        }

        //Get leading node
        uri = IDEPathUtil.RemoveStartingSlash(uri);
        uri = IDEPathUtil.RemoveTrailingSlash(uri);

        int endIndex = uri.IndexOf("/");
        string firstElement;

        if (endIndex < 0)
        {
            firstElement = uri;
        }
        else
        {
            firstElement = uri.Substring(0, endIndex);
        }

        HierarchyNode leadingNode = GetRootNodeByPrefix(firstElement);
        if (leadingNode == null)
        {
            return null;
        }

        //Get node from that leading node
        //Remove leading node from URI
        string remainingURI = uri.Remove(0, firstElement.Length);

        //URI pointed to a root node! (App board node)
        if (remainingURI == string.Empty)
        {
            return leadingNode;
        }

        HierarchyNode returnNode = GetNodeByURISegment(remainingURI, leadingNode);
        return returnNode;
    }

    //Recursively traverse the URI checking if matches
    private HierarchyNode GetNodeByURISegment(string uriSegment, HierarchyNode node)
    {
        if (node == null)
        {
            return null;
        }

        // Segments beyond a Content node are ignored and the Content node is returned, so
        // over-long URIs still resolve.
        if (node.description.type == HierarchyNodeDescription.NodeType.Content
            && !string.IsNullOrEmpty(uriSegment))
        {
            UnifyDebugger.Log("Received URI longer than hierarchy, returning Content node");
            return node;
        }

        uriSegment = IDEPathUtil.RemoveStartingSlash(uriSegment);

        //If this is the end of the uri, we exit recursion
        if (uriSegment == string.Empty)
        {
            return node;
        }

        //Get the table of contents of children we're expecting
        string firstElement = uriSegment.Split('/').First();

        //Get a suitable description for the child node, using our current depth + 1
        int currentDepth = node.description.depth;
        int appMaxDepth = HierarchyManager.instance.appDescriptionMap.GetMaxDepth();

        HierarchyNodeDescription desc;
        if (currentDepth < appMaxDepth)
        {
            desc = HierarchyManager.instance.appDescriptionMap.Get(currentDepth + 1);
        }

        foreach (TreeNode<HierarchyNode> childTreeNode in node.treeNode.children)
        {
            HierarchyNode child = childTreeNode.info;

            if (child.data.prefix == firstElement)
            {
                // Prefix match is exact and case-sensitive; the first matching child wins if
                // prefixes repeat.
                return GetNodeByURISegment(uriSegment.Remove(0, firstElement.Length), child);
            }
        }

        //Node was not found!
        return null;
    }

    private HierarchyNode GetRootNodeByPrefix(string prefix)
    {
        TreeNode<HierarchyNode> searchResult;
        if (!nodeMap.TryGetValue(prefix, out searchResult))
        {
            return null;
        }
        return searchResult.info;
    }

    /// <summary>
    /// Returns an array of all child nodes for the given node that are hierarchy items at the given depth,
    /// Returns an empty list if the given depth is equal to or smaller than the node's depth.
    /// </summary>
    private HierarchyNode[] GetChildNodesOfGivenDepth(HierarchyNode node, int depth)
    {
        int nodeDepth = node.description.depth;

        // Returns an empty array for a depth at or above the node's own, which also ends recursion
        // at leaves.
        if (nodeDepth >= depth)
        {
            UnifyDebugger.LogError("Failed to retrieve child nodes because the requested depth is greater or equal to the node depth");
            return new HierarchyNode[0];
        }

        // Direct children are returned without recursion when they are exactly one level down.
        if (nodeDepth == depth - 1)
        {
            return node.treeNode.children.Select(t => t.info).ToArray();
        }

        List<HierarchyNode> nodesFound = new List<HierarchyNode>();
        foreach (TreeNode<HierarchyNode> childTreeNode in node.treeNode.children)
        {
            HierarchyNode child = childTreeNode.info;
            nodesFound.AddRange(GetChildNodesOfGivenDepth(child, depth));
        }

        return nodesFound.ToArray();
    }

    /// <summary>
    /// Returns the first parent node that uses the given depth. Assumes all nodes above the current depth are unique.
    /// </summary>
    private HierarchyNode GetParentNodeOfGivenDepth(HierarchyNode node, int depth)
    {
        int nodeDepth = node.description.depth;

        if (nodeDepth < depth)
        {
            UnifyDebugger.LogError("Received a node with lower depth than requested");
            return null;
        }

        if (nodeDepth == depth)
        {
            return node;
        }

        // Walks upward through parent; reaching a node with a null parent before the depth matches
        // throws.
        return GetParentNodeOfGivenDepth(node.parent, depth);
    }

    /// <summary>
    /// Returns a package node's child packages. Returns empty array if not found.
    /// </summary>
    public HierarchyNode[] GetChildPackages(HierarchyNode node)
    {
        int nodeDepth = node.description.depth;
        int packageDepth = HierarchyManager.instance.appDescriptionMap.GetMaxDepth();

        // Nodes at package depth (app max + 1) are still accepted; only deeper ones are rejected.
        if (nodeDepth > (packageDepth + 1))
        {
            UnifyDebugger.LogError("Tried to get child packages for a node already under the package depth");
            return new HierarchyNode[] { };
        }

        return GetChildNodesOfGivenDepth(node, HierarchyManager.instance.appDescriptionMap.GetMaxDepth() + 1);
    }

    /// <summary>
    /// Returns a node's child chapter nodes. Returns empty array if not found.
    /// </summary>
    public HierarchyNode[] GetChapterNodes(HierarchyNode node)
    {
        int nodeDepth = node.description.depth;
        int packageDepth = HierarchyManager.instance.appDescriptionMap.GetMaxDepth();

        if (nodeDepth <= packageDepth)
        {
            UnifyDebugger.LogError("Tried to get child chapter nodes for a node above package level");
            return new HierarchyNode[] { };
        }

        int chapterDepth;

        try
        {
            // First() throws when no Chapter description exists; the catch turns that into an
            // empty result.
            HierarchyNodeDescription chapterDescription = node.description.packageDescriptionMap.Get(p => p.Value.type == HierarchyNodeDescription.NodeType.Chapter).First();
            chapterDepth = chapterDescription.depth;
        }
        catch (Exception ex)
        {
            UnifyDebugger.LogError("Error while trying to get chapter depth: " + ex.Message);
            return new HierarchyNode[] { };
        }

        return GetChildNodesOfGivenDepth(node, chapterDepth);
    }

    /// <summary>
    /// Returns a node's child content nodes. Returns empty array if not found.
    /// </summary>
    public HierarchyNode[] GetChildContentNodes(HierarchyNode node)
    {
        int nodeDepth = node.description.depth;
        int appMaxDepth = HierarchyManager.instance.appDescriptionMap.GetMaxDepth();

        if (nodeDepth <= appMaxDepth)
        {
            UnifyDebugger.LogError("Tried to get child content nodes for a node that not belongs to a package tree");
            return new HierarchyNode[] { };
        }

        int contentDepth = node.description.packageDescriptionMap.GetMaxDepth();
        return GetChildNodesOfGivenDepth(node, contentDepth);
    }

    /// <summary>
    /// Returns the parent package of the given node or null if not found.
    /// </summary>
    public HierarchyNode GetParentPackage(HierarchyNode node)
    {
        int appMaxDepth = HierarchyManager.instance.appDescriptionMap.GetMaxDepth();

        // Content nodes go through their chapter because their chapter can be a different node
        // from their tree parent.
        if (node.description.type == HierarchyNodeDescription.NodeType.Content)
        {
            HierarchyNode parentChapter = GetParentChapter(node);

            if (parentChapter == null)
                return null;

            return GetParentPackage(parentChapter);
        }

        // Uses data.depth while the other checks use description.depth; both must agree for this
        // test to hold.
        if (node.data.depth <= appMaxDepth)
        {
            UnifyDebugger.LogError("Received node from App hierarchy");
            return null;
        }

        return GetParentNodeOfGivenDepth(node, appMaxDepth + 1);
    }

    /// <summary>
    /// Returns the parent app of the given node or null if not found.
    /// </summary>
    public HierarchyNode GetParentApp(HierarchyNode node)
    {
        return GetParentNodeOfGivenDepth(node, 1);
    }

    /// <summary>
    /// Returns the parent chapter of the given node (assuming it's in a package hierarchy)
    /// </summary>
    public HierarchyNode GetParentChapter(HierarchyNode node)
    {
        if (node.description.depth <= HierarchyManager.instance.appDescriptionMap.GetMaxDepth())
        {
            UnifyDebugger.LogError("Called GetParentChapter for an app node");
            return null;
        }

        if (node.description.type == HierarchyNodeDescription.NodeType.Content)
        {
            //Check whether this widget contents are located in a different chapter
            if (node.data.chapter != null)
            {
                return node.data.chapter.chapterNode;
            }

            //If not, return its parent
            return node.parent;
        }

        // Chapters are assumed to sit one level above the package's deepest (content) level.
        int chapterDepth = node.description.packageDescriptionMap.GetMaxDepth() - 1;
        return GetParentNodeOfGivenDepth(node, chapterDepth);
    }

    /// <summary>
    /// Returns a chapter node's child chapters. Returns empty array if not found.
    /// </summary>
    public HierarchyNode[] GetChildChapters(HierarchyNode node)
    {
        int nodeDepth = node.description.depth;
        int appMaxDepth = HierarchyManager.instance.appDescriptionMap.GetMaxDepth();

        if (nodeDepth <= appMaxDepth)
        {
            UnifyDebugger.LogError("Tried to get child Chapter nodes for a node that not belongs to a package tree");
            return new HierarchyNode[] { };
        }

        int chapterDepth = node.description.packageDescriptionMap.GetMaxDepth() - 1;
        return GetChildNodesOfGivenDepth(node, chapterDepth);
    }

    /// <summary>
    /// Gets a node all childs which are to be built (is a package and is not disabled or is not a package).
    /// App root nodes are not buildable! Use only with app-internal nodes.
    /// </summary>
    public BuildNodeInfo[] GetBuildableChildNodes(HierarchyNode node, string[] filterPkgPrefixes = null)
    {
        List<BuildNodeInfo> nodeInfo = new List<BuildNodeInfo>();
        Stack<HierarchyNode> childStack = new Stack<HierarchyNode>();
        // Iterative depth-first walk; the start node is included in the results unless filtered
        // out.
        childStack.Push(node);

        while (childStack.Count > 0)
        {
            HierarchyNode current = childStack.Pop();

            //Exclude disabled packages
            if (current.description.type == HierarchyNodeDescription.NodeType.Package
                && current.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.Disabled)
            {
                // Skipping a disabled package also skips its whole subtree, since its children are
                // never pushed.
                continue;
            }

            //Exclude given packages
            if (filterPkgPrefixes != null
                && current.description.type == HierarchyNodeDescription.NodeType.Package
                && filterPkgPrefixes.Any(p => p == current.data.prefix))
            {
                continue;
            }

            //Custom nodes are not buildable
            if (current.description.type != HierarchyNodeDescription.NodeType.Custom)
            {
                BuildNodeInfo nodeData = new BuildNodeInfo();
                nodeData.node = current;

                nodeInfo.Add(nodeData);
            }

            //Recursively push all child nodes
            HierarchyNode[] subChildNodes = GetChildNodes(current);

            foreach (HierarchyNode subChildNode in subChildNodes)
            {
                childStack.Push(subChildNode);
            }
        }

        return nodeInfo.ToArray();
    }

    /// <summary>
    /// Gets the list of child chapters with master page different from null. Also includes top-level 
    /// masterPages. All info filled in.
    /// </summary>
    public BuildNodeInfo[] GetMasterPageChildNodes(HierarchyNode node)
    {
        List<BuildNodeInfo> results = new List<BuildNodeInfo>();
        HierarchyNode[] children;

        if (node.description.type == HierarchyNodeDescription.NodeType.Chapter)
        {
            children = new HierarchyNode[]
            {
                node
            };
        }

        else if (node.description.type == HierarchyNodeDescription.NodeType.Package)
        {
            children = GetChildChapters(node);
        }

        else
        {
            // Disabled packages are filtered out so their master pages are not collected.
            HierarchyNode[] pkgNodes = GetChildPackages(node)
                .Where(x => x.data.packageBuildMode != HierarchyNodeData.PackageBuildMode.Disabled)
                .ToArray();

            List<HierarchyNode> aux = new List<HierarchyNode>();

            foreach (HierarchyNode pkgNode in pkgNodes)
            {
                aux.AddRange(GetChildChapters(pkgNode));
            }

            children = aux.ToArray();
        }

        foreach (HierarchyNode c in children)
        {
            //Current node has empty master page, skip.
            if (string.IsNullOrEmpty(c.data.masterPage))
            {
                continue;
            }

            BuildNodeInfo ni = new BuildNodeInfo();
            ni.isMasterPage = true;
            ni.masterPageName = c.data.masterPage;
            ni.pkgNode = GetParentPackage(c);

            //Add only if we haven't added this master page before
            if (!results.Any(i => i.masterPageName == ni.masterPageName
                                  && i.pkgNode.data.prefix == ni.pkgNode.data.prefix))
            {
                results.Add(ni);
            }
        }

        return results.ToArray();
    }

    /// <summary>
    /// Gets a node all childs with an image != null. Also searches for images of child nodes.
    /// App root nodes are not buildable! Use only with app-internal nodes.
    /// </summary>
    public HierarchyNode[] GetChildNodesWithImages(HierarchyNode node)
    {
        List<HierarchyNode> nodes = new List<HierarchyNode>();

        Stack<HierarchyNode> childStack = new Stack<HierarchyNode>();
        childStack.Push(node);

        while (childStack.Count > 0)
        {
            HierarchyNode current = childStack.Pop();

            if (current.description.type == HierarchyNodeDescription.NodeType.Package
                && current.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.Disabled)
            {
                continue;
            }

            // A node qualifies if its description stores any of cover, 256 or 64 thumbnails.
            HierarchyNodeData.HierarchyNodeDataType flags = current.description.storedData;
            HierarchyNodeData.HierarchyNodeDataType imageMask = HierarchyNodeData.HierarchyNodeDataType.Cover |
                                                                HierarchyNodeData.HierarchyNodeDataType.Thumb256 |
                                                                HierarchyNodeData.HierarchyNodeDataType.Thumb64;

            if ((flags & imageMask) != 0)
            {
                nodes.Add(current);
            }

            //Recursively push all child nodes
            HierarchyNode[] subChildNodes = GetChildNodes(current);
            foreach (HierarchyNode subChildNode in subChildNodes)
            {
                childStack.Push(subChildNode);
            }
        }

        return nodes.ToArray();
    }

    public void Clear()
    {
        nodeMap.Clear();
    }
}
