using UnityEngine;

public class HierarchyNodeDescription
{
    // Even if we were to abandon the app/package designation in favor of "bridging",
    // App+Package is still a valid description of this hierarchy node type
    public enum NodeType
    {
        App,
        Package,
        Chapter,
        Content, // Sections, exercises, anything found within the chapter level
		Custom
    }
	
	// Name of the node, e.g.: "Unit 1", "Chapter 2"
	public string name;
	
	// This is the "true" depth of the node inside its parent node
	public int depth;
	
	public NodeType type;
	public bool hidden;
	
	/// <summary>
	/// Whether the children are fixed by the profile rather than added freely.
	/// </summary>
	public bool fixedSubItems;
	public HierarchyNode[] subItems;
	
	// The package description that this node belongs to
    public NodeDescriptionMap packageDescriptionMap;
	
	// The path for the custom menu template filename
	public string menuTemplateName;
	
	/// <summary>
	/// Flags of which HierarchyNodeData fields this level stores, tested by HasData.
	/// </summary>
	public HierarchyNodeData.HierarchyNodeDataType storedData;


}
