/*
 * Reads and writes per-node XML descriptor files (".d" metafiles) under MasterData.BookRootPath.
 * Each child element of NodeData is mapped onto a public string field by case-insensitive
 * reflection. GetDataFromLevelMetafile loads a descriptor, fills those fields, converts the
 * buildMode and lockState strings into enums, and then parses register data.
 * CreateLevelMetafileForNode writes the same layout back out. EditLevelMetafileForNode deletes the
 * old file, rewrites it, and restores the old text if the rewrite throws. The
 * HierarchyNodeDataType flag names serve as element names and, lowercased, as field names, so the
 * enum and the fields must stay in step.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;

public class HierarchyNodeData
{	
	public static readonly string LevelMetafileExtension = ".d";
	
	/// <summary>
	/// Each bit's name matches a string field case-insensitively, for example "ChangeTimeUtc" finds
	/// changeTimeUtc and "Thumb256" finds thumb256. Values combine, so Name|Id is 2|8 = 10, which
	/// HasData tests against a single bit.
	/// </summary>
	[Flags]
	public enum HierarchyNodeDataType
	{
		None 				= 0,
		Prefix 				= 1 << 0,
		Name 				= 1 << 1,
		Description 		= 1 << 2,
		Id 					= 1 << 3,
		Cover 				= 1 << 4,
		Keywords 			= 1 << 5,
		Acronym 			= 1 << 6,
		Thumb256 			= 1 << 7,
		Thumb64 			= 1 << 8,
		MasterPage 			= 1 << 9,
		BuildMode 			= 1 << 10,
		ChangeTimeUtc 		= 1 << 11,
		LockState 			= 1 << 12,
		BundleSize 			= 1 << 13,
		NumPages 			= 1 << 14
	}
	
	/// <summary>
	/// Parsed from the buildMode string with Enum.Parse, which is case-sensitive, so the stored
	/// text must be spelled like a member, e.g. "Download".
	/// </summary>
	public enum PackageBuildMode
	{
		BuiltIn,
		Download,
		Disabled,
	}

	public enum PackageLockState
	{
		Unlocked,
		Locked
	}
    
	/// <summary>
	/// The HierarchyData fields hold raw element text exactly as read. GetDataFromLevelMetafile
	/// fills them through SetDataInHierarchyNodeData, and CreateLevelMetafileForNode writes back
	/// only the non-empty ones.
	/// </summary>
	[HierarchyData]
	public string prefix;			    // E.g.: "U1", "U2"
	[HierarchyData]
	public string name;				    // E.g.: "Life on the Water", "Algorithms"
	[HierarchyData]
	public string acronym;				// E.g.: "ADFS"
	[HierarchyData]
	public string description;
	[HierarchyData]
	public string id;				    // E.g.: "12583"
	[HierarchyData]
	public string cover;
		
	[HierarchyData]
	public string keywords;		
	
	[HierarchyData]
	public string thumb256;
	[HierarchyData]
	public string thumb64;
	
	[HierarchyData]
	public string masterPage;
	
	[HierarchyData]
	public string buildMode; // See the "PackageBuildMode" enum

	[HierarchyData]
	public string changeTimeUtc;
	
	[HierarchyData]
	public string lockState;
	
	[HierarchyData]
	public string bundleSize;
	[HierarchyData]
	public string numPages;
	
	/// <summary>
	/// These come from attributes and sibling elements of the descriptor, not from NodeData child
	/// elements.
	/// </summary>
	public string hierarchyProfileName;
	public int depth;
	public string[] virtualNodeParents;
	
	// custom node data
	public List<RegisterData> registerNodeData = new List<RegisterData>();	
	
	// Extra data
    public Chapter chapter;
    public Lesson lesson;
    
    /// <summary>
    /// Typed copies of buildMode and lockState, computed only while loading;
    /// CreateLevelMetafileForNode writes the string fields, not these enums.
    /// </summary>
    public PackageBuildMode packageBuildMode = PackageBuildMode.BuiltIn;
    public PackageLockState packageLockState = PackageLockState.Unlocked;
	
	// This function is used to retrieve the data from the metafiles types
	public static HierarchyNodeData GetDataFromLevelMetafile(string nodePath)
	{
		// Accepts absolute or book-relative paths, with or without the extension, and reduces them
		// to a book-relative metafile path before the root is prepended.
		nodePath = FixMetafilePath(nodePath);
		
		nodePath = MasterData.BookRootPath + nodePath;
			
		// Returns null for a missing file, so callers must check the result.
		if(!System.IO.File.Exists(nodePath))
		{
			UnifyDebugger.LogError("LevelMetafile not found at path: " + nodePath);
			return null;
		}
		
		XmlDocument doc = new XmlDocument();
		
		XmlTextReader reader = new XmlTextReader(nodePath);		
		// With no resolver, external resources referenced by the file, such as DTDs, are not
		// fetched.
		reader.XmlResolver = null;
		doc.Load(reader);
		reader.Close();
		
		HierarchyNodeData nodeData = new HierarchyNodeData();
		
		XmlNode dataRoot = doc.SelectSingleNode("/Descriptor/NodeData");

		// If the attribute is not an integer, TryParse leaves depth at 0 and loading continues
		// after the log.
		if(! int.TryParse(dataRoot.Attributes["depth"].Value, out nodeData.depth))
		{
			UnifyDebugger.LogError("Error while parsing node descriptor data, depth attribute is probably missing");
		}
		
		// Iterate through the data from the xml file		
		foreach(XmlNode dataNode in dataRoot.ChildNodes)
		{
			if(dataNode.NodeType == XmlNodeType.Comment) {
				continue;
			}
			
			var dataName = dataNode.Name;
			var dataValue = dataNode.InnerText;
			
			// Element names are matched to fields case-insensitively, so <Name>Algorithms</Name>
			// sets name; unknown names are logged and skipped.
			SetDataInHierarchyNodeData(dataName, dataValue, ref nodeData);
		}
		
		
		var hierarchyProfile = doc.SelectSingleNode("/Descriptor/HierarchyProfile");
		if(hierarchyProfile != null)
		{
			nodeData.hierarchyProfileName = hierarchyProfile.Attributes["name"].Value;
		}
		else
		{
			nodeData.hierarchyProfileName = null;
		}
		
		var virtualParents = doc.SelectNodes("/Descriptor/VirtualParents/VirtualParent");
		// When no VirtualParent elements exist, virtualNodeParents stays null rather than becoming
		// an empty array; names are trimmed.
		if(virtualParents != null && virtualParents.Count > 0)
		{
			nodeData.virtualNodeParents = new string[virtualParents.Count];
			for(int i = 0; i < virtualParents.Count; i++)
			{
				nodeData.virtualNodeParents[i] = virtualParents[i].Attributes["name"].Value.Trim();
			}
		}
		
		
		// This must run after the element loop, since that loop is what fills buildMode. Empty
		// gives BuiltIn; an unparsable value is logged and the field keeps its initializer value,
		// BuiltIn.
		try
		{
			if(!string.IsNullOrEmpty(nodeData.buildMode))
			{
				nodeData.packageBuildMode = (PackageBuildMode) Enum.Parse(typeof(PackageBuildMode), nodeData.buildMode);
			}
			else
			{
				nodeData.packageBuildMode = PackageBuildMode.BuiltIn;
			}
		}
		catch(Exception e)
		{
			UnifyDebugger.LogError("Found node descriptor with 'buildMode' set but failed to convert to PackageBuildMode: " + e.Message);
		}
		
		try
		{
			if(!string.IsNullOrEmpty(nodeData.lockState))
			{
				nodeData.packageLockState = (PackageLockState) Enum.Parse(typeof(PackageLockState), nodeData.lockState);
			}
			else
			{
				nodeData.packageLockState = PackageLockState.Unlocked;
			}
		}
		catch(Exception e)
		{
			UnifyDebugger.LogError("Found node descriptor with 'lockState' set but failed to convert to PackageLockState: " + e.Message);
		}

		#region CustomNodeData
		var registerDataNodeElementList = doc.SelectNodes("/Descriptor/CustomNodeData/RegisterData/Reg");
		// Replaces the initializer's list, so registerNodeData is non-null after loading even with
		// no Reg elements.
		nodeData.registerNodeData = new List<RegisterData>();
		if(registerDataNodeElementList != null)
		{
			for(int i = 0; i < registerDataNodeElementList.Count; i++)
			{
				// Reg elements without a key attribute are dropped entirely.
				if(registerDataNodeElementList[i].Attributes["key"] == null)
				{
					continue;
				}

				var rd = new RegisterData();
				rd.key = registerDataNodeElementList[i].Attributes["key"].Value;
				
				// A missing or unparsable scope (and likewise type below) leaves rd with whatever
				// value RegisterData itself starts with.
				if(registerDataNodeElementList[i].Attributes["scope"] != null)
				{
					try
					{
						rd.scope = (RegisterScope)Enum.Parse(typeof(RegisterScope), registerDataNodeElementList[i].Attributes["scope"].Value);
					}
					catch(Exception e)
					{
						UnifyDebugger.LogException(e);
					}
				}

				if(registerDataNodeElementList[i].Attributes["type"] != null)
				{
					try
					{
						rd.type = (RegisterType)Enum.Parse(typeof(RegisterType), registerDataNodeElementList[i].Attributes["type"].Value);
					}
					catch(Exception e)
					{
						UnifyDebugger.LogException(e);
					}
				}

				// lines and columns are only applied when present and integral; otherwise
				// RegisterData's own values stand.
				int lines;
				if(registerDataNodeElementList[i].Attributes["lines"] != null && int.TryParse(registerDataNodeElementList[i].Attributes["lines"].Value, out lines))
				{
					rd.valuesLineCount = lines;
				}

				int columns;
				if(registerDataNodeElementList[i].Attributes["columns"] != null && int.TryParse(registerDataNodeElementList[i].Attributes["columns"].Value, out columns))
				{
					rd.valuesColumnCount = columns;
				}

				// StringSplitOptions.None keeps empty entries, so the count matches what
				// string.Join wrote; empty inner text yields one empty string.
				rd.values = registerDataNodeElementList[i].InnerText.Split(new string[]{RegisterManagerFileUtil.valuesSeparatorString}, StringSplitOptions.None);
				
				nodeData.registerNodeData.Add(rd);
			}			
		}
		#endregion

		return nodeData;
	}
	
	/// <summary>
	/// Unlike GetDataFromLevelMetafile there is no existence check or TryParse, so a missing file
	/// or bad depth raises an exception to the caller.
	/// </summary>
	public static int GetDepthFromLevelMetafile(string nodePath)
	{
		nodePath = FixMetafilePath(nodePath);
		
		nodePath = MasterData.BookRootPath + nodePath;
		
		XmlDocument doc = new XmlDocument();
		
		XmlTextReader reader = new XmlTextReader(nodePath);
		reader.XmlResolver = null;
		doc.Load(reader);
		reader.Close();
		
		XmlNode dataRoot = doc.SelectSingleNode("/Descriptor/NodeData");
	
		return int.Parse(dataRoot.Attributes["depth"].Value);
	}
	
	// These functions are used by the hierarchy profile code (e.g. when creating the menus in hierarchy view)
	public static bool HasData(HierarchyNodeDescription description, HierarchyNodeDataType type)
	{
		// Nonzero overlap means present: with storedData = Name|Id (10), testing Id (8) gives 8,
		// true, while Cover (16) gives 0, false.
		return ((description.storedData & type) != 0);
	}	
	public static HierarchyNodeDataType[] GetHierarchyNodeAvailableData(HierarchyNodeDescription description)
	{
		List<HierarchyNodeDataType> availableData = new List<HierarchyNodeDataType>();
		
		// Enum.GetNames returns names in value order, so the result lists flags from lowest bit
		// upward, with None excluded.
		string[] strings = Enum.GetNames(typeof(HierarchyNodeDataType));
		string[] filteredStrings = strings.Where(n => n != HierarchyNodeDataType.None.ToString()).ToArray();
		
		foreach(var s in filteredStrings)
		{
			HierarchyNodeDataType t = (HierarchyNodeDataType)Enum.Parse(typeof(HierarchyNodeDataType), s);
			
			if(HasData(description, t))
			{
				availableData.Add(t);
			}
		}
		
		return availableData.ToArray();
	}
	public static string GetHierarchyNodeDataField(string dataName, HierarchyNodeData nodeData)
	{
		// Because lookup ignores case, "Thumb64" and "thumb64" both read the thumb64 field.
		return (string) GetHierarchyNodeDataFieldInfo(dataName).GetValue(nodeData);
	}
	private static System.Reflection.FieldInfo GetHierarchyNodeDataFieldInfo(string dataName)
	{
		// Only public instance fields are searched; the first match is returned, or null when
		// nothing matches.
		System.Reflection.MemberInfo[] info = typeof(HierarchyNodeData).GetMember(
			dataName, 
			System.Reflection.MemberTypes.Field, 
			System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance
		);
		
		return info.Length > 0 ? (System.Reflection.FieldInfo) info[0] : null;
	}
	
	public static void SetDataInHierarchyNodeData(string dataName, string dataValue, ref  HierarchyNodeData dataNode)
	{
		var data = GetHierarchyNodeDataFieldInfo(dataName);
		
		// A null result means no public field carries that name.
		if(data == null)
		{
			// This can happen when we're running dev or runtime builds
			UnifyDebugger.LogError("Error while parsing xml element '" + dataName + "', this message is probably harmless if in Runtime");
			return;
		}
		
		data.SetValue(dataNode, dataValue);
	}
	
	/// <summary>
	/// The depth attribute comes from the depth parameter, not from nodeData.depth.
	/// </summary>
	public static void CreateLevelMetafileForNode(string nodePath, HierarchyNodeData nodeData, int depth)
	{
		XmlDocument doc = new XmlDocument();
		
		XmlElement root = doc.CreateElement("Descriptor");

		XmlElement nodeDataElement = doc.CreateElement("NodeData");
		root.AppendChild(nodeDataElement);
		XmlAttribute nodeDataElementDepthAttribute = doc.CreateAttribute("depth");
		nodeDataElementDepthAttribute.Value = depth.ToString();
		nodeDataElement.Attributes.Append(nodeDataElementDepthAttribute);
		
		doc.AppendChild(root);
		
		var strings = Enum.GetNames(typeof(HierarchyNodeDataType));
		var filteredStrings = strings.Where(n => n != HierarchyNodeDataType.None.ToString()).ToArray();
		
		foreach(var s in filteredStrings)
		{
			HierarchyNodeDataType t = (HierarchyNodeDataType)Enum.Parse(typeof(HierarchyNodeDataType), s);
			
			var info = GetHierarchyNodeDataFieldInfo(s.ToLower());
			var value = (string)info.GetValue(nodeData);
			
			// An element is built for each flag, but only attached when its field has text, so
			// empty fields are absent and reload leaves them null.
			XmlElement e = doc.CreateElement(s);
			e.InnerText = value;
			
			if(!string.IsNullOrEmpty(value))
			{
				nodeDataElement.AppendChild(e);
			}
		}
		
		// HierarchyProfile is written only when a name is set, trimmed to match how it is read.
		if(! string.IsNullOrEmpty(nodeData.hierarchyProfileName))
		{
			XmlNode hierarchyProfileNode = doc.CreateElement("HierarchyProfile");
			
			XmlAttribute hierarchyProfileNameAttr = doc.CreateAttribute("name");
			hierarchyProfileNameAttr.Value = nodeData.hierarchyProfileName.Trim();
			hierarchyProfileNode.Attributes.Append(hierarchyProfileNameAttr);
			
			root.AppendChild(hierarchyProfileNode);
		}
		
		// VirtualParents is written even when empty; reading finds zero children and leaves
		// virtualNodeParents null.
		XmlNode virtualParents = doc.CreateElement("VirtualParents");
		root.AppendChild(virtualParents);
		
		if(nodeData.virtualNodeParents != null)
		{
			foreach(var virtualParentString in nodeData.virtualNodeParents)
			{
				XmlNode virtualParent = doc.CreateElement("VirtualParent");
				XmlAttribute virtualElementNameAttr = doc.CreateAttribute("name");
				virtualElementNameAttr.Value = virtualParentString;
				virtualParent.Attributes.Append(virtualElementNameAttr);
				
				virtualParents.AppendChild(virtualParent);
			}
		}
		
		#region CustomNodeData
		// CustomNodeData/RegisterData is always written, and each Reg carries all five attributes
		// so loading recovers every setting.
		XmlNode customNodeParent = doc.CreateElement("CustomNodeData");
		root.AppendChild(customNodeParent);

		XmlNode registerDataNode = doc.CreateElement("RegisterData");
		customNodeParent.AppendChild(registerDataNode);

		foreach(var r in nodeData.registerNodeData)
		{
			XmlElement rdn = doc.CreateElement("Reg");
			registerDataNode.AppendChild(rdn);
			XmlAttribute keyAttribute = doc.CreateAttribute("key");
			rdn.Attributes.Append(keyAttribute);
			XmlAttribute scopeAttribute = doc.CreateAttribute("scope");
			rdn.Attributes.Append(scopeAttribute);
			XmlAttribute typeAttribute = doc.CreateAttribute("type");
			rdn.Attributes.Append(typeAttribute);
			XmlAttribute linesAttribute = doc.CreateAttribute("lines");
			rdn.Attributes.Append(linesAttribute);
			XmlAttribute columnsAttribute = doc.CreateAttribute("columns");
			rdn.Attributes.Append(columnsAttribute);

			keyAttribute.Value = r.key;
			scopeAttribute.Value = r.scope.ToString();
			typeAttribute.Value = r.type.ToString();
			linesAttribute.Value = r.valuesLineCount.ToString();
			columnsAttribute.Value = r.valuesColumnCount.ToString();

			// Joined with the same separator used by the Split when loading, so values round-trip.
			rdn.InnerText = string.Join(RegisterManagerFileUtil.valuesSeparatorString, r.values);
		}
		
		#endregion

		// XmlWriter.Create with a file name overwrites any existing file at that path.
		string nodeMetafilePath = MasterData.BookRootPath + FixMetafilePath(nodePath);
		
		using(XmlWriter writer = XmlWriter.Create(nodeMetafilePath, MasterData.m_sXMLSettings))
		{
			doc.Save(writer);
		}
	}
	
	public static void EditLevelMetafileForNode(HierarchyNode node, HierarchyNodeData newData)
	{
		// A trailing slash is removed first, so a node directory path gains ".d" directly, e.g.
		// "Unit/Chapter/" becomes "Unit/Chapter.d".
		var metafilePath = IDEPathUtil.RemoveTrailingSlash(node.diskPath) + LevelMetafileExtension;
		
		if(! System.IO.File.Exists(metafilePath))
		{
			UnifyDebugger.LogError("Trying to edit a metafile that does not exist: " + metafilePath);
			return;
		}
		
		// Read metafile contents before deleting it, in case we need to restore it
		var oldMetaFileContents = System.IO.File.ReadAllText(metafilePath);
		// The text is read before deleting, which is what lets the catch block restore it; depth
		// for the new file comes from node.description.depth.
		System.IO.File.Delete(metafilePath);		
		
		try
		{
			CreateLevelMetafileForNode(node.diskPath, newData, node.description.depth);
		}
		catch(Exception e)
		{			
			UnifyDebugger.LogError("Problem while trying to save edited metafile: '" + metafilePath + "', will restore old file - " + e.Message);
			// Restores the previous descriptor byte-for-byte as text, so a failed edit leaves the
			// old contents on disk.
			System.IO.File.WriteAllText(metafilePath, oldMetaFileContents);
		}		
	}
	
	// Expects a path that begins on the Book folder, e.g. "Unit/Chapter"
	private static string FixMetafilePath(string metaFile)
	{
		// Backslashes are converted first so the BookRootPath prefix check compares forward-slash
		// forms; paths already ending in ".d" or the virtual-node extension are left without a
		// second extension.
		var returnPath = IDEPathUtil.ReplaceBackslashWithForwardSlash(metaFile);
		returnPath = IDEPathUtil.RemoveTrailingSlash(returnPath);
		if(returnPath.StartsWith(MasterData.BookRootPath))
		{
			returnPath = returnPath.Remove(0, MasterData.BookRootPath.Length);
		}
		
		if(! (returnPath.EndsWith(LevelMetafileExtension)) && ! (returnPath.EndsWith(HierarchyVirtualTree.VirtualNodeFileExtension)))
		{
			returnPath += LevelMetafileExtension;	
		}
		
		return returnPath;		
	}
	
}
