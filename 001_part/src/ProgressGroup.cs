using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// In order to organize Components for a proper tracking (xAPI or SCORM)
/// the group can be used to get results for desired parts of the document.
/// As component tracking doesn't need to be instanciated and initialized
/// seperately the Group object collects all components per object instance.
/// Per default the group object is created at least once if the document has
/// at least one trackable Component.
/// </summary>
[Serializable()]
public class ProgressGroup
{
	public int id;
	public string name;
	public string register;
	/// <summary>
	/// SerializeField lets Unity and JsonUtility serialize this private list.
	/// </summary>
	[SerializeField]
	List<TrackProperties> trackedComponentList = new List<TrackProperties>();

	public ProgressGroup(int groupId, string groupName, string groupRegister = "")
	{
		id = groupId;
		name = groupName;
		register = groupRegister;
	}

	public void AddTrackedComponent(TrackProperties trackedComponent)
	{
		trackedComponentList.Add(trackedComponent);
	}

	public List<TrackProperties> GetTrackedComponentList()
	{
		// Returns the live list, not a copy, so changes made by callers alter the group.
		return trackedComponentList;
	}
}

/// <summary>
/// Group array. Stores all created and initialized Component's Group Objects. Used for serialization and storing data. (Local Activity State)
/// </summary>
[Serializable()]
public class ProgressGroupArray
{
	public ProgressGroup[] groups;

	public ProgressGroupArray(ProgressGroup[] progressGroups)
	{
		groups = progressGroups;
	}

	public ProgressGroupArray(List<ProgressGroup> progressGroups)
	{
		// ToArray takes a snapshot; groups added to the list later are not included.
		groups = progressGroups.ToArray();
	}

	public string ToJson()
	{
		// The true argument pretty-prints the JSON. JsonUtility writes only public and
		// SerializeField fields.
		return JsonUtility.ToJson(this, true);
	}
}

/// <summary>
/// Track properties of a <see cref="BaseComponent"/> which is part of a <see cref="ProgressGroup"/>.
/// </summary>
[Serializable()]
public class TrackProperties
{
	public string guid;
	public string type;
	public BaseComponent.ComponentAcessDescription state;

	/// <summary>
	/// When no state is given, a component starts as UNVISITED.
	/// </summary>
	public TrackProperties(string componentGuid, string componentType, BaseComponent.ComponentAcessDescription componentState = BaseComponent.ComponentAcessDescription.UNVISITED)
	{
		guid = componentGuid;
		type = componentType;
		state = componentState;
	}
}
