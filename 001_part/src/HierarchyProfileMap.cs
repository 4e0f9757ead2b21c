using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

// Used to keep "XML path" for each node and to hold its respective description (max number of children, type, etc)
public class HierarchyProfileMap
{
	/// <summary>
	/// Relative path, so it resolves against the process working directory.
	/// </summary>
	public static readonly string HierarchyFilePath = "Assets/HierarchyProfile.xml";
	public static readonly string AppHierarchyXmlElementName = "AppHierarchy"; // Name of the element under <HierarchyProfile>
	public static readonly string PackageHierarchyXmlElementName = "PackageHierarchy"; // Name of the element under <HierarchyProfile>

	public AppHierarchyDescriptionParser appDescriptionParser; 
	private System.Collections.Generic.Dictionary<string, NodeDescriptionMap> packageNameDescriptions;
	
	public HierarchyProfileMap()
	{
		appDescriptionParser = new AppHierarchyDescriptionParser();
		packageNameDescriptions = new System.Collections.Generic.Dictionary<string, NodeDescriptionMap>();
	}
	
	/// <summary>
	/// Parses the HierarchyProfile.xml file and puts the parsed data into a map indexed by hierarchy node
	/// The node descriptor map is a "static" definition of how a hierarchy is supposed to look like,
	/// e.g.: "The app hierarchy has three levels: Package, Chapter and Content"
	/// </summary>
	public bool ParseHierarchyFile()
	{
		// Cleared first so reparsing does not hit duplicate keys in Add below.
		packageNameDescriptions.Clear();
		
		// Load the hierarchy profile xml file
		XmlDocument hierarchyProfileDocument = new XmlDocument();
		hierarchyProfileDocument.XmlResolver = null;
		hierarchyProfileDocument.Load(HierarchyFilePath);
		
		XmlNode appHierarchyNode = hierarchyProfileDocument.SelectSingleNode("/HierarchyProfile/" + AppHierarchyXmlElementName);
		XmlNodeList packageHierarchyNodes = hierarchyProfileDocument.SelectNodes("/HierarchyProfile/" + PackageHierarchyXmlElementName);
		
		// An app hierarchy failure aborts parsing, leaving the map empty, while a bad package
		// profile is only logged and skipped.
		if(! appDescriptionParser.ParseHierarchyDescription(appHierarchyNode))
		{
			UnifyDebugger.LogError("Failed to parse App hierarchy");
			return false;
		}
		
		foreach(XmlNode packageHierarchyNode in packageHierarchyNodes)
		{
			var parser = new PackageHierarchyDescriptionParser();
			
			// Throws if a PackageHierarchy element has no name attribute.
			var profileName = packageHierarchyNode.Attributes["name"].Value;
			
			bool success = parser.ParseHierarchyDescription(packageHierarchyNode);
			if(! success)
			{
				UnifyDebugger.LogError("Failed to parse Package profile hierarchy: '" + profileName + "', ignoring...");
			}
			else
			{
				// Two profiles with the same name make Add throw and stop parsing the rest.
				packageNameDescriptions.Add(profileName, parser.descriptionMap);
			}
		}						
		
		return true;
	}
	
	public string[] GetAvailablePackageDescriptions()
	{
		return packageNameDescriptions.Select(n => n.Key).ToArray();
	}
	
	public NodeDescriptionMap GetPackageDescription(string profileName)
	{
		// Throws KeyNotFoundException for an unknown profile name; use
		// GetAvailablePackageDescriptions to check first.
		return packageNameDescriptions[profileName];
	}
}
