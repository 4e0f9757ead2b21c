using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Singleton class that works as an entry point to all the information related to the application hierarchy in a given time.
/// </summary>
public class HierarchyManager
{
	/// <summary>
	/// Contains parsers that hold information about the application and all its loaded Hierarchy Profiles
	/// </summary>
	public HierarchyProfileMap profileMap;

	/// <summary>
	/// Contains all the description information related to the Application Hierarchy,
	/// which is the portion that comes before the first Package (usually Subject, Grade and Book).
	/// </summary>
	public NodeDescriptionMap appDescriptionMap = null;

	/// <summary>
	/// A HierarchyVirtualTree is the generation of a Virtual Tree based on the parsed description maps.
	/// </summary>
	public HierarchyVirtualTree appVirtualTree = null;

	public HierarchyTree nodeTree;

    // used when creating a new package structure from package xml data
    private Dictionary<string, NodeDescriptionMap> packageDescriptions;
    private NodeDescriptionMap currentBranchPackageDescriptionMap;

	public static HierarchyManager instance = new HierarchyManager();
	
	public HierarchyManager()
	{
		profileMap = new HierarchyProfileMap();
		
		packageDescriptions = new Dictionary<string, NodeDescriptionMap>();
		
		nodeTree = new HierarchyTree();
	}

	public bool ParseAppHierarchyDescriptionInEditor()
	{
		if(!profileMap.ParseHierarchyFile())
		{
			return false;
		}
		
		appDescriptionMap = profileMap.appDescriptionParser.descriptionMap;
		
		appVirtualTree = new HierarchyVirtualTree(appDescriptionMap);
		
		return true;
	}

	/// <summary>
	/// Parses the information from a xml string holding information about the Application Hierarchy.
	/// </summary>
	/// <param name="xmlContent">String retrieved from the application's hierarchy.xml file.</param>
    public bool ParseAppHierarchyDescription(string xmlContent)
    {
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xmlContent);
		XmlNode appHierarchyNode = doc.SelectSingleNode("/App/AppHierarchy");
		
		AppHierarchyDescriptionParser parser = 
			new AppHierarchyDescriptionParser();
		
		if(!parser.ParseHierarchyDescription(appHierarchyNode))
		{
			return false;
		}
		
		appDescriptionMap = parser.descriptionMap;
		
		return true;
    }
	
	/// <summary>
	/// Call this method when editing DorleTro data do create/validate the hierarchy structure and profiles.
	/// </summary>
	public void CreateStructureFromDisk()
	{		
		if(!Application.isEditor)
		{
			UnifyDebugger.Log("Called CreateStructureFromDisk() outside editor, ignoring...");
			return;
		}
		
		// Depth 1 is the first application level, so a map whose max depth is 0 or less gives
		// nothing to attach disk folders to; packages start at max depth + 1.
		if(appDescriptionMap == null || appDescriptionMap.GetMaxDepth() <= 0)
		{
			UnifyDebugger.LogError("Cannot create disk structure without node descriptions parsed");
			return;
		}
		
		// The tree is rebuilt from scratch on every call, so any node added earlier from XML or a
		// previous disk scan is dropped here.
		nodeTree.Clear();
		
		string[] dirs = Directory.GetDirectories(MasterData.BookRootPath);
		
		foreach(string dir in dirs)
		{				
			TreeNode<HierarchyNode> node = new TreeNode<HierarchyNode>(new HierarchyNode());
			node.info.treeNode = node;
			node.info.parent = null;
			
			node.info.description = appDescriptionMap.Get(1);
			
			node.info.data = HierarchyNodeData.GetDataFromLevelMetafile(dir);
			
			node.info.diskPath = MasterData.BookRootPath + node.info.data.prefix + "/";
			
			node.info.uri[0] = node.info.data.prefix;
			
			appVirtualTree.BuildVirtualTree(node);
			
			FillPathAndURI(node, 1, appDescriptionMap.GetMaxDepth());
			
			nodeTree.AddRootNode(node);
			
			TreeNode<HierarchyNode> PkgTreeBranch = new TreeNode<HierarchyNode>(new HierarchyNode());
			
			// Package-level nodes are collected under a throwaway branch first, because their real
			// parents are only known after their metafiles name them as virtual parents.
			FillTreeBranch(dir, appDescriptionMap.GetMaxDepth() + 1, PkgTreeBranch);
			
			// now add all the nodes, finding the right parents by the virtual parent field
			foreach(TreeNode<HierarchyNode> PkgNode in PkgTreeBranch.children)
			{
				// The package disk path hangs directly off the root folder, whatever virtual
				// parents it later gets attached to.
				PkgNode.info.diskPath = node.info.diskPath + PkgNode.info.data.prefix + "/";
				
				string[] virtualParents = PkgNode.info.data.virtualNodeParents;
				
				// A package that names no virtual parent is read from disk but never joins the
				// tree.
				if(virtualParents == null || virtualParents.Length <= 0)
				{
					continue;
				}
				
				foreach(string parent in virtualParents)
				{
					HierarchyNode parentNode = null;
					
					// "root" attaches the package straight to the top node; any other value is a
					// dotted path below the root prefix, e.g. "G1.B2" under prefix "S" becomes the
					// URI "S/G1/B2".
					if(parent == "root")
					{
						parentNode = node.info;
					}
					else
					{
						string parentURI = node.info.data.prefix + "/" + parent.Replace(".", "/");
			
						parentNode = nodeTree.GetNodeByURI(parentURI);
						
						if(parentNode == null)
						{
							UnifyDebugger.LogError("Failed to get virtual node: '" + 
								parentURI + "' for package: " + PkgNode.info.data.prefix);
			
							continue;
						}
					}
					
					// A package listing several parents is added as a child of each, so one node
					// can sit under more than one parent and carry one URI per parent.
					parentNode.treeNode.AddChild(PkgNode);
					
					PkgNode.info.parent = parentNode;
				
					int minDepth = PkgNode.info.description.packageDescriptionMap.GetMinDepth();
					int maxDepth = PkgNode.info.description.packageDescriptionMap.GetMaxDepth(); 
					// Paths and URIs are refilled from the parent again after each attachment,
					// which adds the extra URI for the new parent.
					FillPathAndURI(parentNode.treeNode, minDepth, maxDepth);
				}
			}
		}
	}
	
	private void FillTreeBranch(string basePath, int depth, TreeNode<HierarchyNode> parent)
	{				
		basePath = IDEPathUtil.ReplaceBackslashWithForwardSlash(basePath);
		basePath = IDEPathUtil.RemoveTrailingSlash(basePath);
		
		// A folder ending in "VT" is skipped entirely, along with everything below it.
		if(basePath.EndsWith("VT"))
		{
			return;
		}
		
		string[] files = Directory.GetFiles(basePath, "*" + HierarchyNodeData.LevelMetafileExtension);
		

		
		HierarchyNodeData[] nodeDatas = new HierarchyNodeData[files.Length];
		
		for(int i = 0; i < files.Length; i++)
		{
			nodeDatas[i] = HierarchyNodeData.GetDataFromLevelMetafile(files[i]);
		}
		
		//only retrieve nodes for this depth
		nodeDatas = nodeDatas.Where(d => d.depth == depth).ToArray();
		
		
		
		foreach(HierarchyNodeData data in nodeDatas)
		{	
			HierarchyNodeDescription childDescription = null;
			
			 // The first level past the application hierarchy is the package level; its metafile
			 // picks the profile that describes every deeper level of this branch.
			 if(depth == appDescriptionMap.GetMaxDepth() + 1)
			 {
			 	//this is the root node, set the packageDescriptionMap
			 	if(!string.IsNullOrEmpty(data.hierarchyProfileName))
			 	{
			 		currentBranchPackageDescriptionMap = 
						profileMap.GetPackageDescription(data.hierarchyProfileName);
				}
				else
				{
					UnifyDebugger.LogError("Found Package without a hierarchy profile specified: " + 
						data.prefix + " at depth " + data.depth);

					continue;
				}
			}
			
			// The profile stays set in a field between calls, so deeper levels reuse the one
			// chosen by the last package met.
			if(currentBranchPackageDescriptionMap == null)
			{
				UnifyDebugger.LogError("Found pos-App node before Package node parsed");
				continue;
			}
			
			childDescription = currentBranchPackageDescriptionMap.Get(depth);
			
			if(childDescription == null)
			{
				UnifyDebugger.LogError("Error while retrieving node description for depth: " + depth);
				// Returning here, not continuing, drops every remaining sibling at this depth.
				return;
			}

			childDescription.packageDescriptionMap = currentBranchPackageDescriptionMap;

			if(childDescription.fixedSubItems)
			{
				// A level with fixed sub items or a hidden level is built once from its
				// description for the whole folder, so the loop ends after the first matching
				// metafile.
				FillSubItemTreeBranch(basePath, depth, childDescription, parent);
				
				return;
			}

			else if(childDescription.hidden)
			{
				FillHiddenTreeBranch(basePath, depth, childDescription, parent);
				
				return;
			}
			
			TreeNode<HierarchyNode> childNode = new TreeNode<HierarchyNode>();

			HierarchyNode childInfo = new HierarchyNode();
			childInfo.data = data;
			childNode.info = childInfo;

			if(data.depth != depth)
			{
				UnifyDebugger.LogError("Incorrect depth for node '" +
					data.prefix + "': expecting '" + depth + "' but found '" + data.depth + "'");
			}

			childInfo.description = childDescription;
			childInfo.parent = parent.info;
			childInfo.treeNode = childNode;
			
			// Children are filled before this node joins its parent, so a whole subtree is added
			// at once.
			FillTreeBranch(basePath + "/" + data.prefix, depth + 1, childNode);
			
			parent.AddChild(childNode);

		}//foreach(node)
	}
	
	private void FillSubItemTreeBranch(string basePath, int depth, 
		HierarchyNodeDescription description, TreeNode<HierarchyNode> parent)
	{
		foreach(HierarchyNode subItem in description.subItems)
		{
			TreeNode<HierarchyNode> subItemTreeNode = new TreeNode<HierarchyNode>();

			string subItemPath = basePath + "/" + subItem.data.prefix;
			
			// Fixed sub items without a matching folder on disk are left out of the tree.
			if(!Directory.Exists(subItemPath))
			{
				continue;
			}
			
			HierarchyNode subItemInfo = new HierarchyNode();
			subItemTreeNode.info = subItemInfo;
			subItemInfo.data = subItem.data;
			subItemInfo.description = description;
			subItemInfo.parent = parent.info;
			subItemInfo.treeNode = subItemTreeNode;
			
			FillTreeBranch(subItemPath, depth + 1, subItemTreeNode);
			
			parent.AddChild(subItemTreeNode);
		}
	}
	
	//
	// children hidden nodes may "connect" with non-adjacent levels of the real hierarchy
	//
	private void FillHiddenTreeBranch(string basePath, int depth, 
		HierarchyNodeDescription description, TreeNode<HierarchyNode> parent)
	{
		// in order for hidden nodes to work, the files must be on the same directory
		string[] files = Directory.GetFiles(basePath, "*" + HierarchyNodeData.LevelMetafileExtension);
		
		files = files.Where(m => depth == HierarchyNodeData.GetDepthFromLevelMetafile(m)).ToArray();
		
		foreach(string file in files)
		{
			TreeNode<HierarchyNode> node = new TreeNode<HierarchyNode>();

			HierarchyNode nodeInfo = new HierarchyNode();
			node.info = nodeInfo;
			nodeInfo.description = description;
			nodeInfo.data = HierarchyNodeData.GetDataFromLevelMetafile(file);
			nodeInfo.parent = parent.info;
			nodeInfo.treeNode = node;
			
			// The same folder is scanned again one level down, since hidden levels keep their
			// children's metafiles beside their own.
			FillTreeBranch(basePath, depth + 1, node);
			
			parent.AddChild(node);
		}
	}
	
	/// <summary>
	/// Recursively iterates the resulting tree to fill the 'path' field of all nodes.
	/// </summary>
	/// <param name="node"></param>
	private void FillPathAndURI(TreeNode<HierarchyNode> node, int depth, int maxDepth)
	{
		// The depth limit stops the walk before it runs into package levels that have their own
		// paths and URIs.
		if(depth > maxDepth)
		{
			return;
		}

		foreach(TreeNode<HierarchyNode> child in node.children)
		{
            if (child.info.isVirtual)
            {
                // Virtual and hidden nodes have no folder of their own and share their parent's
                // disk path.
                child.info.diskPath = node.info.diskPath;
            }
            else if (!child.info.description.hidden)
            {
				child.info.diskPath = node.info.diskPath + child.info.data.prefix + "/";
            }
            else
            {
                child.info.diskPath = node.info.diskPath;
            }
			
			//since we're possibly going to have multiple parents (e.g. Lesson appearing both on Unit and Level)
			//we must be able to store multiple URIs
			
			// the last field of a node's URI is initialized as empty by default
			int lastUriPathIndex = child.info.uri.Length - 1;
			
			// 'node' is the node between its description (depth-wise) and the node twice up in the description depth-wise.
			
			string regularPathness = node.info.uri.First() + "/" + child.info.data.prefix;

			// A new node's only URI slot starts empty and takes the first URI; a different URI
			// found through another parent is appended, and one equal to the last stored URI is
			// not added again.
			if(child.info.uri[lastUriPathIndex] == string.Empty)
			{
				child.info.uri[lastUriPathIndex] = regularPathness;
			}
			else if(child.info.uri[lastUriPathIndex] != regularPathness)
			{
				string[] updatedUri = new string[child.info.uri.Length + 1];
				Array.Copy(child.info.uri, updatedUri, child.info.uri.Length);
				updatedUri[updatedUri.Length - 1] = regularPathness;
				child.info.uri = updatedUri;
			}
			
			FillPathAndURI(child, depth + 1, maxDepth);
		}
	}

	public void Clear()
	{
		if(appDescriptionMap != null)
		{
			appDescriptionMap.Clear();
		}
		
		if(packageDescriptions != null)
		{
			packageDescriptions.Clear();
		}

		if(nodeTree != null)
		{
			nodeTree.Clear();
		}
	}

	#region Methods to parse and fill structure through an XML Document (from package.xml)

	/// <summary>
	/// Parses the information from a xml string holding 
	/// hierarchy information about a Package, to be filled into a structure.
	/// </summary>
	/// <param name="xmlContent"> String retrieved from the package.xml file corresponding to a package.</param>
	public void ParsePackageHierarchyFromXml(string xmlContent)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xmlContent);
		XmlNode root = doc.SelectSingleNode("/Package");
		XmlNode packageHierarchyNode = root.SelectSingleNode("./PackageHierarchy");
		XmlNode packageDataNode = root.SelectSingleNode("./Data");
		string packagePrefix = root.Attributes["prefix"].Value;
		
		PackageHierarchyDescriptionParser parser = new PackageHierarchyDescriptionParser();
		parser.ParseHierarchyDescription(packageHierarchyNode);
		
		packageDescriptions[packagePrefix] = parser.descriptionMap;
	}

	/// <summary>
	/// Creates the structure from the file hierarchy XML.
	/// </summary>
	/// <param name="xmlContent">Xml content.</param>

	public void CreateStructureFromXml(string xmlContent)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xmlContent);
		// The first child is taken to be the XML declaration, so the root element is read as its
		// next sibling; a file without a declaration is not recognised as either kind.
		XmlNode nodeToCheck = doc.FirstChild.NextSibling;
		
		if(nodeToCheck.Name == "App")
		{
			CreateAppStructureFromXml(doc);
		}
		else if(nodeToCheck.Name == "Package")
		{
			//create the tree straight up with the data acquired from the xml
			CreatePackageStructureFromXml(doc);
		}

	}
	

	private void CreateAppStructureFromXml(XmlDocument doc)
	{
		XmlNode packageDataNode = doc.SelectSingleNode("/App/Data");
		TreeNode<HierarchyNode> PkgTreeBranch = new TreeNode<HierarchyNode>();
		FillAppStructureFromXml(packageDataNode.FirstChild, 1, PkgTreeBranch);
		
		//also set the URI of the root node
		PkgTreeBranch.children.First().info.uri[0] = PkgTreeBranch.children.First().info.data.prefix;
		
		FillPathAndURI(PkgTreeBranch.children.First(), 1, appDescriptionMap.GetMaxDepth());

		nodeTree.AddRootNode(PkgTreeBranch.children.First());
	}
	
	private void FillAppStructureFromXml(XmlNode node, int startingDepth, TreeNode<HierarchyNode> treeNode)
	{
		while(node != null)
		{
			if(node.NodeType == XmlNodeType.Comment)
			{
				node = node.NextSibling;
				continue;
			}
			
			TreeNode<HierarchyNode> newNode = new TreeNode<HierarchyNode>();
			
			HierarchyNode child = new HierarchyNode();

			// Reads the description map through the singleton rather than this object.
			child.description = instance.appDescriptionMap.Get(startingDepth);
			child.data.depth = startingDepth;
			
			newNode.info = child;
			child.treeNode = newNode;

			foreach(XmlAttribute attribute in node.Attributes)
			{
				HierarchyNodeData.SetDataInHierarchyNodeData(attribute.Name, attribute.Value, ref child.data);
			} 

			XmlNode firstChildNode = node.ChildNodes
				.Cast<XmlNode>().FirstOrDefault(c => c.NodeType != XmlNodeType.Comment);
			if(firstChildNode != null)
			{
				FillAppStructureFromXml(firstChildNode, startingDepth + 1, newNode);
			}
			
			treeNode.AddChild(newNode);
			
			newNode.info.parent = treeNode.info;
			
			node = node.NextSibling;
		}

	}
	
	private void CreatePackageStructureFromXml(XmlDocument doc)
	{
		XmlNode packageDataNode = doc.SelectSingleNode("/Package/Data");
		TreeNode<HierarchyNode> PkgTreeBranch = new TreeNode<HierarchyNode>();
		// Package descriptions must already be parsed with ParsePackageHierarchyFromXml, since the
		// Package element looks its profile up by prefix and the lookup throws when it is missing.
		FillPackageStructureFromXml(packageDataNode.FirstChild, 
			appDescriptionMap.GetMaxDepth() + 1, PkgTreeBranch);

		XmlNodeList virtualParents = doc.SelectNodes("/Package/VirtualParents/VirtualParent");
		
		foreach(XmlNode parent in virtualParents)
		{
			// "root" becomes the app prefix followed by a trailing slash, so the root node must be
			// findable under that URI.
			string parentURI = AppController.currentAppPrefix + "/" + 
				(parent.InnerText != "root"? parent.InnerText : string.Empty);

			HierarchyNode parentNode = nodeTree.GetNodeByURI(parentURI);

			if(parentNode != null)
			{
				parentNode.treeNode.AddChild(PkgTreeBranch.children.First());
				PkgTreeBranch.children.First().info.parent = parentNode; //the fill path method gathers phantom URIs
				//from node's childs parents (dur)

				FillPathAndURI(parentNode.treeNode, appDescriptionMap.GetMaxDepth(), 
					currentBranchPackageDescriptionMap.GetMaxDepth());
			}

		}
		
		// Chapter indexes are set once the package is built, after the chapter nodes exist.
		FillChapterIndex(PkgTreeBranch);
	}
	
	private void FillPackageStructureFromXml(XmlNode node, int startingDepth, TreeNode<HierarchyNode> treeNode)
	{
		if(node.Name == "Package")
		{
			currentBranchPackageDescriptionMap = 
				packageDescriptions[node.Attributes["prefix"].Value];
		}			
		
		TreeNode<HierarchyNode> newNode = new TreeNode<HierarchyNode>();
		HierarchyNode child = new HierarchyNode();

		child.description = currentBranchPackageDescriptionMap.Get(startingDepth);
		child.description.packageDescriptionMap = currentBranchPackageDescriptionMap;

		child.data.depth = startingDepth;
		// The depth is written into the shared description object, so every node using that
		// description sees the last value set.
		child.description.depth = startingDepth;
		
		child.parent = treeNode.info;

		newNode.info = child;
		child.treeNode = newNode;

		foreach(XmlAttribute attribute in node.Attributes)
		{
			if(attribute.Name == "buildmode")
			{
				// An empty build mode means BuiltIn; any other value must be an exact enum name or
				// Enum.Parse throws.
				if(string.IsNullOrEmpty(attribute.Value))
				{
					child.data.packageBuildMode = HierarchyNodeData.PackageBuildMode.BuiltIn;
				}
				else
				{
					object enumValue = Enum.Parse(typeof(HierarchyNodeData.PackageBuildMode), attribute.Value);
					child.data.packageBuildMode = (HierarchyNodeData.PackageBuildMode)enumValue;
				}
			}

			HierarchyNodeData.SetDataInHierarchyNodeData(attribute.Name, attribute.Value, ref child.data);
		}
		
		XmlNode[] childNodes = node.ChildNodes.Cast<XmlNode>().
			Where(c => c.NodeType != XmlNodeType.Comment).ToArray();
		
		// Chapter children are pages grouped into lessons, which the chapter loader reads, so they
		// are not built as hierarchy levels.
		if(node.Name != "Chapter")
		{
			//for the rest of the nodes, recursively iterate till fields are filled, and add the child as a children to the new node
			foreach(XmlNode childNode in childNodes)
			{
				FillPackageStructureFromXml(childNode, startingDepth + 1, newNode);
			}
		}
		else
		{
			// record and prepare the Chapter data for old structure loader to use
			InsertOldStructureInChapterNode(child, childNodes);
		}

		treeNode.AddChild(newNode);
	}

	/// <summary>
	/// Prepares the ChapterNode and its lessons to be created by ChapterLoader.
	/// </summary>
	/// <param name="chapterNode">Chapter node, as described on the package hierarchy parser.</param>
	/// <param name="contentNodes">Content nodes.</param>
	private void InsertOldStructureInChapterNode(HierarchyNode chapterNode, XmlNode[] contentNodes)
	{
		HierarchyNodeData chapterData = chapterNode.data;
		
		int chapterId;
		
		if(!int.TryParse(chapterData.id, out chapterId))
		{
			UnifyDebugger.LogError("Failed to parse Chapter Id: '" + chapterData.id + 
			                       "', it must be in numeric format");
			// A chapter id that is not a number falls back to 1, so several bad ids end up with
			// the same id.
			chapterId = 1;
		}
		
		Chapter chapter = new Chapter(
			chapterData.name, 
			null,
			1, 
			"GUID",
			chapterId);

		chapterData.chapter = chapter;
		
		chapter.chapterNode = chapterNode;
		
		//update masterpage
		
		HierarchyNode packageNode = nodeTree.GetParentPackage(chapterNode);
		
		if(!String.IsNullOrEmpty(chapterNode.data.masterPage))
		{
			Page masterPage = new Page(Page.PageType.MASTER_PAGE, null);
			// The master page path is the package prefix, the master page name and a fixed "_p1"
			// suffix, e.g. "PKG/Master_p1".
			masterPage.masterPagePath = packageNode.data.prefix + "/" + chapterNode.data.masterPage + "_p1";
			masterPage.masterPageChapter = chapter;
			
			chapter.masterPage = masterPage;
			chapter.masterPageName = chapterNode.data.masterPage;
		}
		
		//
		//prepare the structure so that the normal loading process works, creating the needed Lesson tree
		//
		foreach(XmlNode contentNode in contentNodes)
		{
			string prefix = contentNode.Attributes["prefix"].Value;
			string name = contentNode.Attributes["name"].Value;
			string description = contentNode.Attributes["description"] == null? string.Empty : 
				contentNode.Attributes["description"].Value;
			string keywordsString = contentNode.Attributes["keywords"] == null? string.Empty
				: contentNode.Attributes["keywords"].Value;

			// Every child element, comments included, counts as a page.
			int pageCount = contentNode.ChildNodes.Count;
			
			Lesson lesson = new Lesson(name, chapter, keywordsString, description, prefix, pageCount, 0L);

			chapter.AddLesson(lesson);

			NodeDescriptionMap lessonPackageDescription =
				chapterNode.description.packageDescriptionMap;
			
			int maxDepth = lessonPackageDescription.GetMaxDepth();

			TreeNode<HierarchyNode> lessonTreeNode = new TreeNode<HierarchyNode>(new HierarchyNode());
			lessonTreeNode.info.treeNode = lessonTreeNode;
			// Lesson nodes always take the deepest description level of the package profile.
			lessonTreeNode.info.description = lessonPackageDescription.Get(maxDepth);
			lessonTreeNode.info.description.packageDescriptionMap = lessonPackageDescription;
			lessonTreeNode.info.data.prefix = prefix;
			lessonTreeNode.info.data.lesson = lesson;
			lessonTreeNode.info.data.chapter = chapter;
			
			chapterNode.treeNode.AddChild(lessonTreeNode.info.treeNode);
		}
	}

	/// <summary>
	/// Parses each node of the package structure, recursively until the last node is reached,
	/// making sure that Chapter index variables are incremental. 
	/// </summary>
	/// <param name="node"></param>
	private void FillChapterIndex(TreeNode<HierarchyNode> node)
	{
		TreeNode<HierarchyNode> firstChild = node.children.FirstOrDefault();
			
		if(firstChild == null)
			return;
		
		HierarchyNodeDescription.NodeType firstChildType = firstChild.info.description.type;
		
		// Only the first child's type is checked; if it is a chapter, all siblings get indexes 0,
		// 1, 2 in order, so each must carry a chapter.
		if(firstChildType != HierarchyNodeDescription.NodeType.Chapter)
		{
			foreach(TreeNode<HierarchyNode> childNode in node.children)
			{
				FillChapterIndex(childNode);
			}
		}
		else
		{
			for(int i = 0; i < node.children.Count; i++)
			{
				node.children[i].info.data.chapter.Index = i;
			}
		}
	}
	#endregion

	/// <summary>
	/// Method that writes Hierarchy node tree into a text file for further inspection (useful for debugging).
	/// </summary>
	/// <param name="branch"> Hierarchy Node to start writing the tree.</param>
	/// <param name="writer"> Writer object associated with a textfile.</param>
	public void WriteTreeBranchInFile(TreeNode<HierarchyNode> branch, StreamWriter writer)
	{
		HierarchyNode info = branch.info;
		HierarchyNodeData data = info.data;
		HierarchyNodeDescription description = info.description;
		
		int depth = description.depth;
		
		string tabs = string.Empty;
		
		// Depth 1 is written with no indent; each deeper level adds one tab.
		for(int i = 0; i < depth - 1; i++)
			tabs += '\t';
		
		string nodeString = tabs + data.prefix + " (" + description.name + ")";
		
		if(!description.hidden)
		{
			// Nodes reached through more than one parent print "Multiple" instead of a URI, and
			// hidden nodes are marked with an asterisk.
			writer.WriteLine(nodeString + " - " + (info.uri.Length <= 1 ? info.uri.First() : "Multiple"));
		}
		else
		{
			writer.WriteLine(nodeString + "* - " + info.uri.First());
		}
		
		foreach(TreeNode<HierarchyNode> childNode in branch.children)
		{
			WriteTreeBranchInFile(childNode, writer);
		}
	}
}

/// <summary>
/// Class that will hold all the information for a node of the hierarchy.
/// </summary>
public class HierarchyNode
{
	/// <summary>
	/// Description for this node, dictated by PackageHierarchy.xml
	/// </summary>
	public HierarchyNodeDescription description;
	
	/// <summary>
	/// Data for this node type, taken from _prefix_level.xml
	/// </summary>
	public HierarchyNodeData data;
	
	public HierarchyNode parent;
	public TreeNode<HierarchyNode> treeNode;

	public bool isVirtual;
	
	public long lastChangeTime;
	
	public string diskPath;
	
	//uri needs to be an array, to support phantom nodes
	public string[] uri;
	
	public HierarchyNode()
	{
		data = new HierarchyNodeData();
		parent = null;
	
		isVirtual = false;
	
		lastChangeTime = 0;

		uri = new string[1];
		uri[0] = string.Empty;
	}

	public void SaveData()
	{
		HierarchyNodeData.EditLevelMetafileForNode(this, data);
	}
}
