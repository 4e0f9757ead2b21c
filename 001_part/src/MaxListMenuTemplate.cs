using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class MaxListMenuTemplate : MenuTemplateBase
{
    /// <summary>
    /// Max Depth Range of how many levels are shown to the user.
    /// </summary>
    public int maxNodeDepthRangeInt = 3;
    public Transform positionReference;
    public float identation = 20f;
    private HierarchyNode nodeReference;
    /// <summary>
    /// Counts entries per depth for index labels; it is never cleared, so counts keep rising over
    /// redisplays.
    /// </summary>
    private Dictionary<int, int> depthNodeNumber = new Dictionary<int, int>();

    /// <summary>
    /// Inherits from base. Called when the app initializes to this template.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        maxNodeDepthRange = (ushort)maxNodeDepthRangeInt;
    }
    /// <summary>
    /// Draw the nodes in the layout
    /// </summary>
    /// <param name="parentNode">Parent Node to draw its children</param>
    /// <param name="_maxNodeDepthRange">Max Depth of the node tree</param>
    public override void DisplayNodes(HierarchyNode parentNode, ushort _maxNodeDepthRange)
    {
        ushort currentMaxNodeDepthRange = 0;
        if (_maxNodeDepthRange == 0)
        {
            currentMaxNodeDepthRange = maxNodeDepthRange;
        }
        else
        {
            currentMaxNodeDepthRange = _maxNodeDepthRange;
        }

        // Needs two prefabs: index 0 for top-level or current-depth entries, index 1 for deeper
        // indented ones.
        if (menuIconPrefab.Length <= 1)
        {
            UnifyDebugger.LogError("No MenuIconPrefab associated in the MaxListMenuTemplate.");
            return;
        }
        nodeReference = parentNode;

        base.DisplayNodes(parentNode, currentMaxNodeDepthRange);

        if (menuIcons.Count > 0)
        {
            foreach (MaxListMenuIcon menu in menuIcons)
            { 
                // This destroys the whole GameObject of each MaxListMenuIcon.
                Destroy(menu.gameObject);
            }
            menuIcons.Clear();
        }

        AddChildren(null);
    }

    /// <summary>
    /// Inherits from base. Called when a new icon is added to the menu after an click event. 
    /// In other words, after a create children click event. This should only be used really if the menu layout is not infinite.
    /// </summary>
    /// <param name="nodeUpdated">New Node that is being update in the screen. It exists already but is not being shown in the menu.</param>
    public override void UpdateNodesFromIconClick(MenuIconBase nodeUpdated)
    {
        base.UpdateNodesFromIconClick(nodeUpdated);
    }
    /// <summary>
    /// Inherits from base. Overriten to track if the Downloadables icons should be updated with the nodepth, otherwise will not inherit from base
    /// and will call base directly without check
    /// </summary>
    /// <param name="menuNodeBase">Node clicked. This is overrided because we need the node depth incremented manually, because every IconMenuTemplate, implements a different way to calcule the next node depth.</param>
    protected override void OnIconClicked(MenuIconBase menuNodeBase)
    {
        currentNodeDepth = (ushort)(menuNodeBase.representedMenuNode.data.depth + 1);
        base.OnIconClicked(menuNodeBase);
    }
    /// <summary>
    /// Inherits from base. Variation of the class where the download object is not displayed. By paramount it should be outside of the Max Range Depth, otherwise should call base.
    /// </summary>
    /// <param name="nodeClickedDepth">Depth of the node that was clicked.</param>
    /// <returns></returns>
    protected override bool CheckNodeDepth(ushort nodeClickedDepth)
    {
        return base.CheckNodeDepth(nodeClickedDepth);
    }

    private void AddChildren(MaxListMenuIcon parent)
    {
        // A parent with no children logs and adds nothing; a null parent means start from
        // nodeReference.
        if (parent != null && (HierarchyManager.instance.nodeTree.GetChildNodes(parent.representedMenuNode)).Length <= 0)
        {
            UnifyDebugger.LogError("Parent node is empty.");
            return;
        }
        MaxListMenuIcon lastInList = parent;

        bool isFirst = true;

        foreach (HierarchyNode child in
        HierarchyManager.instance.nodeTree.GetChildNodes(parent == null ? nodeReference : parent.representedMenuNode))
        {
            MaxListMenuIcon currentNode = null;
            // Every top-level call uses prefab 0; deeper nodes use prefab 1 with indentation
            // scaled by depth, e.g. depth 3 at 20 gives 60.
            if (child.data.depth == currentNodeDepth || parent == null)
            {
                currentNode = Instantiate(menuIconPrefab[0]) as MaxListMenuIcon;
                currentNode.gameObject.SetActive(true);
                isFirst = false;
            }
            else
            {
                currentNode = Instantiate(menuIconPrefab[1]) as MaxListMenuIcon;
                currentNode.gameObject.SetActive(true);
                currentNode.identation = child.data.depth * identation;
            }
            currentNode.representedMenuNode = child;

            currentNode.transform.parent = positionReference;

            SolnonexIndexedLabel nil = currentNode.GetComponent<SolnonexIndexedLabel>();

            if (nil)
            {
                if (!depthNodeNumber.ContainsKey(child.data.depth))
                {
                    depthNodeNumber.Add(child.data.depth, 1);
                }
                else
                {
                    depthNodeNumber[child.data.depth]++;
                }

                nil.labelText = HierarchyManager.instance.nodeTree.GetNodeDisplayName(child);

                // Once a prefab 0 entry has been made in this call, isFirst stays false, so no
                // later entry in it gets an index text.
                if (isFirst)
                {
                    nil.indexText = "  " + depthNodeNumber[child.data.depth];
                }
            }

            if (lastInList)
            {
                // Walks to the current chain end, because recursive calls may already have
                // appended descendants after lastInList.
                while (lastInList.next != null)
                {
                    lastInList = lastInList.next;
                }
                currentNode.previous = lastInList;
                currentNode.previous.next = currentNode;
            }
            else
            {
                currentNode.transform.localPosition = Vector3.zero;
                lastInList = currentNode;
            }

            currentNode.parent = parent;

            menuIcons.Add(currentNode);

            // Recursion depth is limited by the base CheckNodeDepth rule on the entry's depth.
            if (CheckNodeDepth((ushort)currentNode.representedMenuNode.data.depth))
            {
                AddChildren(currentNode);
            }
        }

    }

    private void RemoveNodeDepth(ushort depth)
    {
        foreach (MaxListMenuIcon t in menuIcons.Where(x => x.representedMenuNode.data.depth >= depth))
        {
            Destroy(t.gameObject);
        }
    }
}
