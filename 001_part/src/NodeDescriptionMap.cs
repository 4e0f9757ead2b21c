using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds a set of <see cref="HierarchyNodeDescription"/> which resolve a depth level on their owner's application <see cref="HierarchyTree"/>
/// </summary>
public class NodeDescriptionMap
{
    Dictionary<int, HierarchyNodeDescription> descriptionMap;
    public string packageMenuTemplateName;

    public NodeDescriptionMap()
    {
        descriptionMap = new Dictionary<int, HierarchyNodeDescription>();
    }

    public bool Add(HierarchyNodeDescription nodeDescription)
    {
        // One description per depth; a duplicate depth is rejected and the first one kept.
        if (descriptionMap.ContainsKey(nodeDescription.depth))
        {
            return false;
        }

        descriptionMap.Add(nodeDescription.depth, nodeDescription);
        return true;
    }

    public string[] GetNodeNames()
    {
        return descriptionMap.Select(p => p.Value.name).ToArray();
    }

    /// <returns>Node description at <paramref name="depth"/></returns>
    public HierarchyNodeDescription Get(int depth)
    {
        // A missing depth returns null with a warning, so callers reading description fields will
        // throw on gaps.
        if (!descriptionMap.ContainsKey(depth))
        {
            UnifyDebugger.LogWarning("Trying to get an invalid hierarchy depth node (depth=" + depth + ")");
            return null;
        }

        return descriptionMap[depth];
    }

    /// <summary>
    /// Returns search results in form of HierarchyNodeDescriptions array given expression matching these descriptions.
    /// </summary>
    public HierarchyNodeDescription[] Get(Func<KeyValuePair<int, HierarchyNodeDescription>, bool> func)
    {
        return descriptionMap.Where(func).Select(kvp => kvp.Value).ToArray();
    }

    /// <returns>Highest level (deepest) on the app tree (node structure)</returns>
    public int GetMaxDepth()
    {
        // An empty map reports 0 for both max and min depth, not an error.
        if (descriptionMap.Count <= 0)
        {
            return 0;
        }

        return descriptionMap.Keys.Max();
    }

    /// <returns>Lower level (nodes just below the app root) on the node structure</returns>
    public int GetMinDepth()
    {
        if (descriptionMap.Count <= 0)
        {
            return 0;
        }

        return descriptionMap.Keys.Min();
    }

    public void Clear()
    {
        descriptionMap.Clear();
        packageMenuTemplateName = string.Empty;
    }
}
