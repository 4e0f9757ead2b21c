/*
 * Reads an XML hierarchy description into a NodeDescriptionMap. Child elements other than comments
 * are sorted by their depth attribute. The Package element only supplies a package-wide menu
 * template name. Every other element becomes a HierarchyNodeDescription: SetHierarchyXMLNodeInfo
 * fills it, it is tagged App or Custom, and it is added to the map. The parse returns false on the
 * first bad node, refused add, hidden App node or missing App node. BuildNodeInfo separately
 * copies files found under outputPath to destination directories, or onto a single destination
 * file.
 */
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.IO;

public class AppHierarchyDescriptionParser : HierarchyDescriptionParser
{
	/// <summary>
	/// Set to null at the start of each parse and set when an App element is read, so a parse that
	/// returns true leaves it non-null.
	/// </summary>
	public HierarchyNodeDescription appNodeDesc;
	
	public AppHierarchyDescriptionParser() : base()
	{}

	public override bool ParseHierarchyDescription(XmlNode hierarchyDescriptionNode)
	{
		if(hierarchyDescriptionNode == null)
		{
			UnifyDebugger.LogError("Error parsing hierarchy: xml node is null");
			return false;
		}

		// Both results are public fields, so they are emptied here so that no node from an earlier
		// parse survives into this one.
		descriptionMap.Clear();
		appNodeDesc = null;

        var childNodes = hierarchyDescriptionNode.ChildNodes;

        // A missing depth counts as 0, so an element without depth, such as a Package element,
        // sorts first. OrderBy is stable, so equal depths keep document order. For example, depths
        // 2, none, 1 are visited as none, 1, 2.
        var nodeList = childNodes.Cast<XmlNode>()
            .Where(n => n.NodeType != XmlNodeType.Comment)
            .OrderBy(d => int.Parse(d.Attributes["depth"] == null ? "0" : d.Attributes["depth"].Value));

		foreach(XmlNode node in nodeList)
		{
			if(node.Name == "Package")
			{
				// If the attribute is absent, the package template name is not touched here.
				XmlAttribute packageMenuTemplateNameAtt = node.Attributes[MenuTemplateAttributeName];
				if(packageMenuTemplateNameAtt != null)
					descriptionMap.packageMenuTemplateName = packageMenuTemplateNameAtt.Value;
				continue;
			}

			HierarchyNodeDescription desc = new HierarchyNodeDescription();
			// A node with bad data stops the whole parse.
			if(!SetHierarchyXMLNodeInfo(node, ref desc))
				return false;
			// With several App elements, appNodeDesc ends up pointing at the last one read.
			if(node.Name == "App")
			{
				appNodeDesc = desc;
				desc.type = HierarchyNodeDescription.NodeType.App;
			}
			else
				desc.type = HierarchyNodeDescription.NodeType.Custom;

			// This holds only for the App node just read; the check runs before Add, so a hidden
			// App node never enters the map.
			if(ReferenceEquals(desc, appNodeDesc) && desc.hidden)
			{
				UnifyDebugger.LogError("ERROR: App node cannot be hidden");
				return false;
			}

			// Add reports refusal by returning false; its log message names the node's depth as
			// the repeated value.
			if(!descriptionMap.Add(desc))
			{
				UnifyDebugger.LogError("Error while loading hierarchy description, found two or more nodes with the same depth (" + desc.depth + ")");
				return false;
			}


			// Set after Add; desc is a reference (appNodeDesc can hold null), so this changes the
			// same object that was passed to Add.
			desc.menuTemplateName = GetMenuTemplateName(node);
		}

		// Nodes already added stay in descriptionMap even though this returns false.
		if(appNodeDesc == null)
		{
			UnifyDebugger.LogError("App special node type was not specified");
			return false;
		}

		UnifyDebugger.Log("AppHierarchy loaded successfully");
		return true;
	}
}

/// <summary>
/// Per-node copy job: files are relative names under outputPath, and destinationPaths are folders,
/// or full file paths when destinationIsFile is true.
/// </summary>
public class BuildNodeInfo
{
	public HierarchyNode node;
	public string outputPath;
	public string[] destinationPaths;
	public bool destinationIsFile;
	public string[] files;
	public bool isMasterPage;
	public string masterPageName;

	public HierarchyNode pkgNode;

	/// <summary>
	/// Both arrays start with one null entry, so a caller must fill slot 0 or replace the array;
	/// null entries are logged and skipped during copying.
	/// </summary>
	public BuildNodeInfo ()
	{
		destinationPaths = new string[1];
		files = new string[1];
		destinationIsFile = false;
	}

	public BuildNodeInfo(HierarchyNode node) : this()
	{
		this.node = node;
	}

	/// <summary>
	/// Each non-empty destination receives its own full copy of every file in files.
	/// </summary>
	public void CopyFilesToDestinationPaths()
	{
		foreach(string path in destinationPaths)
		{
			if(!string.IsNullOrEmpty(path))
			{
				CopyFilesToPath(path);
			}else{
				UnifyDebugger.Log("Ignoring file copy due to empty/null destination path for node:" + (node == null ? "Null Node": node.uri.First()));
			}
		}
	}

	public void CopyFilesToPath(string path)
	{
		// Directory mode creates the folder and makes sure it ends in "/", so path + file joins
		// into a file path.
		if(!destinationIsFile)
		{
			if(!Directory.Exists(path))
				Directory.CreateDirectory(path);
			path = IDEPathUtil.RemoveTrailingSlash(path) + "/";
		}else
		{
			// File mode strips the file name text to get the containing folder, e.g.
			// "out/pages/p1.png" becomes "out/pages/", and creates that folder.
			string pathOnly = path.Replace(Path.GetFileName(path), string.Empty);
			pathOnly = IDEPathUtil.RemoveTrailingSlash(pathOnly) + "/";
			if(!Directory.Exists(pathOnly))
				Directory.CreateDirectory(pathOnly);
		}

		// This rewrites the outputPath field itself, so later calls see the slash-terminated
		// value.
		outputPath = IDEPathUtil.RemoveTrailingSlash(outputPath) + "/";

		foreach(string file in files)
		{
			if(string.IsNullOrEmpty(file))
			{
				UnifyDebugger.LogError("File entry is null. Ignoring entry.");
				continue;
			}

			string absSrcFileName = outputPath + file;
			if(!File.Exists(absSrcFileName))
			{
				UnifyDebugger.LogError("Trying to copy a file that does not exists: " + absSrcFileName);
				continue;
			}

			string absDestFileName = null;
			// In file mode every source file targets the same path, so with several files each
			// copy replaces the previous one and the last file in the list is left.
			if(!destinationIsFile)
				absDestFileName = path + file;
			else
				absDestFileName = path;
			
			if(File.Exists(absDestFileName))
			{
				UnifyDebugger.Log("Overwriting file: " +  absDestFileName);
			}
			try {
				// Overwrite is allowed; a failed copy is logged and the remaining files are still
				// attempted.
				File.Copy(absSrcFileName, absDestFileName, true);
			} catch (System.Exception err) {
				UnifyDebugger.LogError("Failed to copy file from '"+absSrcFileName+"' to '"+absDestFileName+"': "+err.Message);
			}
		}
	}
}

public abstract class HierarchyDescriptionParser
{
	public NodeDescriptionMap descriptionMap;
	public static readonly string MenuTemplateAttributeName = "menuTemplate";
	/// <summary>
	/// Lower-cased data must be word tokens separated by commas and/or spaces, with an optional
	/// trailing comma; "prefix, name lockstate," passes, "prefix;name" fails.
	/// </summary>
	protected static readonly string nodeDataCorrectFormatPattern = @"^\w+(?:(?:,\s*|\s+)\w+)*,?\s*$";
	/// <summary>
	/// TYPE is replaced by a lower-cased enum name, e.g. ",?\s?prefix,?\s?", and the result is
	/// tested against the data string.
	/// </summary>
	protected static readonly string nodeDataPattern = @",?\s?TYPE,?\s?";

	public HierarchyDescriptionParser()
	{
		descriptionMap = new NodeDescriptionMap();
	}

	public abstract bool ParseHierarchyDescription(XmlNode hierarchyDescriptionNode);

	protected virtual bool SetHierarchyXMLNodeInfo(XmlNode node, ref HierarchyNodeDescription nodeDescription)
	{
		nodeDescription.name = node.Attributes["name"].Value;

		// The name, depth and data attributes are all read directly; on an unparsable depth the
		// method stops and returns false.
		if(!int.TryParse(node.Attributes["depth"].Value, out nodeDescription.depth))
		{
			UnifyDebugger.LogError("Invalid data found in 'depth' attribute: " + node.Attributes["depth"].Value);
			return false;
		}

		// Lower-casing here pairs with the lower-cased enum names below, so data tokens match
		// regardless of letter case.
		string data = node.Attributes["data"].Value.ToLower();
		System.Text.RegularExpressions.Regex nodeCorrectFormat = new System.Text.RegularExpressions.Regex(nodeDataCorrectFormatPattern);
		if(!nodeCorrectFormat.IsMatch(data))
		{
			UnifyDebugger.LogError("Node data description in incorrect format: " + data);
			return false;
		}

		// Mandatory flags are set first and the declared types are ORed on afterwards, so data can
		// add flags but never remove the mandatory ones.
		SetMandatoryNodeData(nodeDescription);

		string[] expectedDataTypes = System.Enum.GetNames(typeof(HierarchyNodeData.HierarchyNodeDataType));
		foreach(string expectedType in expectedDataTypes)
		{
			System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(nodeDataPattern.Replace("TYPE", expectedType.ToLower()));
			if(reg.IsMatch(data))
			{
				nodeDescription.storedData |= (HierarchyNodeData.HierarchyNodeDataType)System.Enum.Parse(
					typeof(HierarchyNodeData.HierarchyNodeDataType), expectedType);
			}
		}

		// Only the text "true", in any letter case, enables these flags; anything else or a
		// missing attribute means false.
		nodeDescription.fixedSubItems = node.Attributes["fixedSubItems"] != null && node.Attributes["fixedSubItems"].Value.ToLower() == "true";
		nodeDescription.hidden = node.Attributes["hidden"] != null && node.Attributes["hidden"].Value.ToLower() == "true";

		if(nodeDescription.fixedSubItems && nodeDescription.hidden)
		{
			UnifyDebugger.LogError("Cannot define a 'hidden' node with 'fixedSubItems'");
			return false;
		}

		if(nodeDescription.fixedSubItems)
		{
			List<HierarchyNode> subItemsList = new List<HierarchyNode>();
			// Each non-comment child becomes a fixed sub-item: its element name becomes the prefix
			// and its inner text the name. For example, <Item>Intro</Item> gives prefix "Item" and
			// name "Intro", at the parent's depth.
			for(int i = 0; i < node.ChildNodes.Count; i ++)
			{
				XmlNode item = node.ChildNodes[i];
				if(item.NodeType == XmlNodeType.Comment)
					continue;

				HierarchyNode hNode = new HierarchyNode();
				hNode.data.prefix = item.Name;
				hNode.data.name = item.InnerText;
				hNode.data.depth = nodeDescription.depth;

				subItemsList.Add(hNode);
			}

			if(subItemsList.Count <= 0)
			{
				UnifyDebugger.LogError("Node '" + node.Name + "' has fixedSubItems but none was specified");
				return false;
			}
			nodeDescription.subItems = subItemsList.ToArray();
		}
		return true;
	}

	/// <summary>
	/// Returns the trimmed menuTemplate value, or an empty string when the attribute is absent.
	/// </summary>
	public string GetMenuTemplateName(XmlNode node)
	{
		XmlAttribute templateNameAttTag = node.Attributes[MenuTemplateAttributeName];
		if(templateNameAttTag == null)
			return string.Empty;

		return templateNameAttTag.Value.Trim();
	}

	/// <summary>
	/// Overwrites storedData with Prefix alone and then adds extra flags by the node's name
	/// attribute: Package gains BuildMode and LockState, and Content gains ChangeTimeUtc,
	/// BundleSize and NumPages.
	/// </summary>
	void SetMandatoryNodeData(HierarchyNodeDescription description)
	{
		description.storedData = HierarchyNodeData.HierarchyNodeDataType.Prefix;
		if(description.name == "Package")
		{	
			description.storedData |= HierarchyNodeData.HierarchyNodeDataType.BuildMode;
			description.storedData |= HierarchyNodeData.HierarchyNodeDataType.LockState;
		}
		if(description.name == "Content")
		{
			description.storedData |= HierarchyNodeData.HierarchyNodeDataType.ChangeTimeUtc;
			description.storedData |= HierarchyNodeData.HierarchyNodeDataType.BundleSize;
			description.storedData |= HierarchyNodeData.HierarchyNodeDataType.NumPages;
		}
	}
}
