/*
 * Reads the child elements of a hierarchy XML node into node descriptions and stores them in the
 * inherited descriptionMap, where two nodes may not share a depth. It remembers which descriptions
 * are the Package, Chapter and Content levels. Parsing succeeds only when all three of those
 * element names appear, depths are unique and the Content level is not hidden.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Xml;

public class PackageHierarchyDescriptionParser : HierarchyDescriptionParser
{

    public HierarchyNodeDescription packageNodeDesc;
    public HierarchyNodeDescription chapterNodeDesc;
    public HierarchyNodeDescription contentNodeDesc;
    public PackageHierarchyDescriptionParser()
        : base()
    {

    }

   
    public override bool ParseHierarchyDescription(XmlNode hierarchyDescriptionNode)
    {

        if (hierarchyDescriptionNode == null)
        {
			UnifyDebugger.LogError("Error parsing hierarchy: xml node is null");
            return false;
        }

		descriptionMap.Clear();

        // Cleared so a failed or repeated parse never keeps levels from an earlier description.
        packageNodeDesc = chapterNodeDesc = contentNodeDesc = null;

        // Comments are skipped and the rest sorted by their integer depth attribute, e.g. depths
        // 2, 0, 1 are handled as 0, 1, 2. A child without a numeric depth makes the attribute
        // lookup or Int32.Parse throw instead of returning false.
        var nodes = hierarchyDescriptionNode.ChildNodes.Cast<XmlNode>()//Children is IEnumerable<XmlNode>
                            .Where(n => n.NodeType != XmlNodeType.Comment)
                            .OrderBy(d => System.Int32.Parse(d.Attributes["depth"].Value));
        foreach (XmlNode nodeXML in nodes)
        {
            HierarchyNodeDescription nodeDesc = new HierarchyNodeDescription();

            // A node the helper rejects aborts the whole parse, leaving the map partly filled.
            if (!SetHierarchyXMLNodeInfo(nodeXML, ref nodeDesc))
                return false;

            switch (nodeXML.Name)
            {
                case "Package":
                    // A repeated element name replaces the earlier reference, so the last one in
                    // depth order wins.
                    packageNodeDesc = nodeDesc;
                    nodeDesc.type = HierarchyNodeDescription.NodeType.Package;
                    break;

                case "Chapter":
                    chapterNodeDesc = nodeDesc;
                    nodeDesc.type = HierarchyNodeDescription.NodeType.Chapter;
                    break;

                case "Content":
                    contentNodeDesc = nodeDesc;
                    nodeDesc.type = HierarchyNodeDescription.NodeType.Content;
                    break;

                default:
                    nodeDesc.type = HierarchyNodeDescription.NodeType.Custom;
                    break;
            }

            // A reference comparison that is true only when this node was just taken as Content.
            if (nodeDesc == contentNodeDesc && nodeDesc.hidden)
            {
                UnifyDebugger.LogError("ERROR: Content node cannot be hidden");
                return false;
            }

		
			if (descriptionMap.Add(nodeDesc) == false)
			{
                UnifyDebugger.LogError("Error while loading hierarchy description, "
						+ "found two or more nodes with the same depth (" + nodeDesc.depth + ")");
				return false;
			}

            // Set after the map accepts the node; the map holds this same object, so the stored
            // entry gets the name too.
            nodeDesc.menuTemplateName = GetMenuTemplateName(nodeXML);
        }

        if (packageNodeDesc == null || chapterNodeDesc == null || contentNodeDesc == null)
        {
            UnifyDebugger.LogError("Not all three special node types were specified, you must define: Package, Chapter and Content");
            return false;
        }

        return true;
    }
}
