using System.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class that contains the data for a generic source.
/// It can point to a property, method or a literal.
/// </summary>
[Serializable]
public class SuperTriggerDataSource {

    public SuperTriggerReflectionType reflectionType;
    public ActionReceiver obj;
	public string objType;
	public string key;

	public bool isDataLiteral;
	public LiteralPropertyVault literalParameter;

    /// <summary>
    /// Internal memberInfo object found by reflection.
    /// </summary>
    public MemberInfo memberInfo { get; set; }

	/// <summary>
	/// Internal attribute object found by reflection.
	/// </summary>
	public Attribute attribute { get; set; }
    
    /// <summary>
    /// Returns the type of the object (dicovered by reflection).
    /// </summary>
    public Type TryGetType() {

        Type type = null;

        // A live object's type wins; otherwise the stored name is tried as given, then qualified
        // with the UnityEngine and UnityEngine.UI assemblies.
        if (obj != null) {
            type = obj.GetType();
        }

        if (type == null) {
            type = Type.GetType(objType);
        }

        if (type == null) {
            type = Type.GetType(objType + ", UnityEngine");
        }

        if (type == null) {
            type = Type.GetType(objType + ", UnityEngine.UI");
        }

        return type;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    public SuperTriggerDataSource Clone() {

        SuperTriggerDataSource info = new SuperTriggerDataSource();
        info.reflectionType = reflectionType;
        // The object reference is shared, while the literal value is copied into a new vault.
        info.obj = obj;
        info.objType = objType;
        info.key = key;

        info.isDataLiteral = isDataLiteral;
        if(literalParameter != null) {
            info.literalParameter = new LiteralPropertyVault();
            info.literalParameter.StoreValue(literalParameter.RestoreValue(), literalParameter.TryGetType());
        }

        return info;
    }
}

/// <summary>
/// Class that contains tree-based hierarchy with the user configured actions for a response.
/// In a sense, a set of results is treated as a valid source for another API call.
/// </summary>
public class SuperTriggerActionTree {

	public SuperTriggerDataSource actionSource;
	public List<SuperTriggerActionTree> actionParameters = new List<SuperTriggerActionTree>();

    /// <summary>
    /// Main method that invokes the configured action and recursivelly checks for action parameters.
    /// </summary>
    public object Invoke() {

		//	Source not yet configured. Ignoring.
		if(actionSource == null) {
			return null;
		}

		object result = null;

        // A literal returns its stored value and ignores any nested parameters.
        if (actionSource.isDataLiteral) {

            if (actionSource.literalParameter == null) {
                return null;
            }

            result = actionSource.literalParameter.RestoreValue();
        }
        else {

            if (actionSource.TryGetType() == null || String.IsNullOrEmpty(actionSource.key)) {
                return null;
            }

            //	Before get final action result it is needed to compute all action parameters
            List<object> actionParamsList = new List<object>();
            // Parameters are evaluated depth first, in list order, before the owning member is
            // looked up.
            foreach (SuperTriggerActionTree action in actionParameters) {
                actionParamsList.Add(action.Invoke());
            }

            //	Invoke the configured action
            MethodInfo mInfo = null;

            if (actionSource.reflectionType == SuperTriggerReflectionType.PROPERTY) {
                PropertyInfo propInfo = actionSource.TryGetType().GetProperty(actionSource.key, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (propInfo != null) {
                    // A property is read through its getter, so it must have exactly zero
                    // configured parameters.
                    mInfo = propInfo.GetGetMethod();
                }
            }
            else if (actionSource.reflectionType == SuperTriggerReflectionType.METHOD) {
                mInfo = actionSource.TryGetType().GetMethod(actionSource.key, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            }

            if (mInfo == null) {
                return null;
            }

			//	Check if the method's parameter count matches the configured parameters
            if (mInfo.GetParameters().Length != actionParamsList.Count) {
                return null;
            }
			
			ParameterInfo[] pInfos = mInfo.GetParameters();
			for(int i = 0; i < pInfos.Length; i++) {

				actionParamsList[i] = GenericPropertyConverter.TryConvertProperty(
					pInfos[i].ParameterType, actionParamsList[i]);
			}

            // Passes null for a parameterless call; on a static member the target object is
            // ignored.
            result = mInfo.Invoke(actionSource.obj, actionParamsList.Count > 0 ? actionParamsList.ToArray() : null);
        }

		if(result == null) {
			return null;
		}

        // String results that form a valid expression are replaced by their evaluated value; a
        // failed or empty evaluation leaves them as they are.
        if (result is string) {
            string resultStr = result.ToString();
            if (ExpressionEvaluator.instance != null && ExpressionEvaluator.instance.IsValidExpression(resultStr)) {
                string evaluated = string.Empty;
                ExpressionEvaluator.instance.Evaluate(resultStr, out evaluated);
                if (!string.IsNullOrEmpty(evaluated)) {
                    result = evaluated;
                }
            }
        }

        return result;
	}

    /// <summary>
    /// Converts the tree to a nodes array, easier to serialize.
    /// </summary>
    public SuperTriggerActionArray ToArray() {

        // Keys are assigned in preorder: a root with two leaf parameters gives keys 0, 1, 2, both
        // children having parent 0.
        int _currKey = 0;
        return new SuperTriggerActionArray(GetTreeNodes(ref _currKey, -1).ToArray());
    }

    private List<SuperTriggerActionNode> GetTreeNodes(ref int key, int parent) {

        List<SuperTriggerActionNode> nodes = new List<SuperTriggerActionNode>();

        if(actionSource == null) {
            return nodes;
        }

        nodes.Add(new SuperTriggerActionNode(actionSource.Clone(), key, parent));

        parent = key;
        for (int i = 0; i < actionParameters.Count; i++) {
            // Advanced before each child, so every node gets a unique key that increases through
            // the subtree.
            key = key + 1;
            nodes.AddRange(actionParameters[i].GetTreeNodes(ref key, parent));
        }

        return nodes;
    }
}

/// <summary>
/// Class that contains a list of nodes that represents a tree-based API call hierarchy.
/// </summary>
[Serializable]
public class SuperTriggerActionArray {

    [NonSerialized]
    public SuperTriggerActionTree actionTree;
    public SuperTriggerActionNode[] actionNodes = new SuperTriggerActionNode[0];

    public SuperTriggerActionArray(SuperTriggerActionNode[] actionNodes) {
        this.actionNodes = actionNodes;
    }

    /// <summary>
    /// Convert to a tree-based API call hierarchy.
    /// </summary>
    public SuperTriggerActionTree ToTree(bool clone = true) {

        // An empty array gives a tree with no source, which Invoke treats as unconfigured and
        // returns null.
        if(actionNodes.Length == 0) {
            return new SuperTriggerActionTree();
        }

        // Only the first root is kept; with several nodes whose parent is -1, the rest are
        // dropped.
        return GetChildNodes(-1, clone).First();
    }

    private List<SuperTriggerActionTree> GetChildNodes(int parent, bool clone) {

        List<SuperTriggerActionTree> actions = new List<SuperTriggerActionTree>();

        // Siblings are ordered by key, which keeps parameter order equal to the saved order.
        foreach (SuperTriggerActionNode node in actionNodes.Where((node) => node.parent == parent).OrderBy((node) => node.key).ToArray()) {

            SuperTriggerActionTree actionTree = new SuperTriggerActionTree();
            actionTree.actionSource = !clone ? node.actionSource : node.actionSource.Clone();
            actionTree.actionParameters = GetChildNodes(node.key, clone);

            actions.Add(actionTree);
        }

        return actions;
    }
}

/// <summary>
/// Class that represents a set of method and its parameters.
/// </summary>
[Serializable]
public class SuperTriggerActionNode {
    public SuperTriggerDataSource actionSource;
    public int key;
    public int parent;

    public SuperTriggerActionNode(SuperTriggerDataSource actionSource, int key, int parent) {
        this.actionSource = actionSource;
        this.key = key;
        this.parent = parent;
    }
}
