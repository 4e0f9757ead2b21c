/*
 * Keeps the list of quiz groups in memory as a lazily created singleton, loaded from XML when it
 * is constructed and written back to XML only in the editor. Loading prefers a file under the
 * persistent data path and falls back to the bundled QuizGroups text resource. Callers look groups
 * up by Guid, id or contained quiz Guid, and move quizzes between groups. The name list and index
 * helpers share one layout, with "None" first and "Edit Groups" last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class QuizGroupsManager
{
	/// <summary>
	/// Also assigned by the constructor, so constructing a second instance directly replaces the
	/// one the accessor returns.
	/// </summary>
	private static QuizGroupsManager _instance;
	public string GroupsXMLPath
	{
		get
		{
			return Application.persistentDataPath + "/Unify/Resources/QuizGroups.xml";
		}
	}
	public string GroupsXMLEditorPath
	{
		get
		{
			return Application.dataPath + "/Unify/Resources/QuizGroups.xml";
		}
	}
	public List<QuizGroup> myGroups;
	public static QuizGroupsManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new QuizGroupsManager();
			}
			return _instance;
		}
	}

	public QuizGroupsManager()
	{
		_instance = this;
		myGroups = new List<QuizGroup>();
		LoadXML();
	}
	/// <summary>
	/// If neither the persistent file nor the resource exists, it logs and returns, leaving
	/// myGroups empty. Otherwise each /groups/group node becomes one QuizGroup.
	/// </summary>
	private void LoadXML()
	{
		XmlDocument doc = new XmlDocument();
		if (QuizComponent.CheckFileExists(GroupsXMLPath))
		{
			doc = QuizComponent.ReadFile(GroupsXMLPath);
		}
		else
		{
			TextAsset sourceXML = Resources.Load<TextAsset>("QuizGroups");
			if (sourceXML == null)
			{
				UnifyDebugger.Message("QuizGroups.xml not found.");
				return;
			}
			doc.LoadXml(sourceXML.text);
		}
		XmlNodeList groups = doc.SelectNodes("/groups/group");
		foreach (XmlNode node in groups)
		{
			QuizGroup group = new QuizGroup(node);
			myGroups.Add(new QuizGroup(node));
		}
	}
	/// <summary>
	/// Outside the editor nothing is written. In the editor it rebuilds a root &lt;groups&gt;
	/// element from every group and writes it to the data-path file, not the persistent one LoadXML
	/// reads first.
	/// </summary>
	public void SaveXML()
	{
		if (!Application.isEditor)
		{
			UnifyDebugger.Message("Can't save QuizGroups XML during runtime");
			return;
		}
		XmlDocument doc = new XmlDocument();
		XmlElement groupsNode = doc.CreateElement("groups");
		doc.AppendChild(groupsNode);
		foreach (QuizGroup group in myGroups)
		{
			groupsNode.AppendChild(group.GetGroupNode(doc));
		}
		QuizComponent.SaveFile(GroupsXMLEditorPath, doc.OuterXml);
	}
	public QuizGroup GetGroupByGUID(string guid)
	{
		QuizGroup group = myGroups.FirstOrDefault((QuizGroup g) => string.Equals(g.Guid, guid));
		return group;
	}
	public QuizGroup GetGroup(string groupID)
	{
		QuizGroup group = myGroups.FirstOrDefault((QuizGroup g) => string.Equals(g.id, groupID));
		return group;
	}
	public QuizGroup GetQuizGroup(string compGUID)
	{
		QuizGroup group = myGroups.Find((QuizGroup q) => q.QuizesInfo.ContainsKey(compGUID));
		return group;
	}
	/// <summary>
	/// For example, with three groups the array has five entries: "None" at 0, the three ids at 1
	/// to 3, and "Edit Groups" at 4.
	/// </summary>
	public string[] GetGroupNames()
	{
		string[] names = new string[myGroups.Count + 2];
		names[0] = TextManager.GetText("None");
		for (int i = 1; i < myGroups.Count + 1; i++)
		{
			names[i] = myGroups[i - 1].id;
		}
		names[myGroups.Count + 1] = TextManager.GetText("Edit Groups");
		return names;
	}
	/// <summary>
	/// The result is shifted by one to match GetGroupNames, so the second group gives 2. A missing
	/// Guid still gives -1.
	/// </summary>
	public int FindGroupIndex(string guid)
	{
		int idx = myGroups.FindIndex((QuizGroup g) => string.Equals(guid, g.Guid));
		return (idx != -1) ? (idx + 1) : (-1);
	}
	public QuizGroup GetNewGroup()
	{
		QuizGroup newGroup = new QuizGroup(string.Empty);
		return newGroup;
	}
	/// <summary>
	/// Saves even when newGroup is null.
	/// </summary>
	public void AddGroup(QuizGroup newGroup)
	{
		if (newGroup != null)
		{
			myGroups.Add(newGroup);
		}
		SaveXML();
	}
	/// <summary>
	/// The quiz is first taken out of the first group that holds it. An empty or unknown groupName
	/// therefore leaves it in no group.
	/// </summary>
	public void AddQuizTo(string groupName, string guid, float quizWeight)
	{
		RemoveQuiz(guid);
		if (!string.IsNullOrEmpty(groupName))
		{
			QuizGroup group = myGroups.FirstOrDefault((QuizGroup q) => q.id == groupName);
			if (group != null)
			{
				group.AddComponent(guid, quizWeight);
			}
		}
	}
	public void RemoveQuiz(string guid)
	{
		QuizGroup group = myGroups.FirstOrDefault((QuizGroup q) => q.QuizesInfo.ContainsKey(guid));
		if (group != null)
		{
			group.RemoveComponent(guid);
		}
	}
	/// <summary>
	/// Empties each group's quizzes but keeps the groups themselves, and does not save.
	/// </summary>
	public void ClearGroups()
	{
		foreach (QuizGroup group in myGroups)
		{
			group.QuizesInfo.Clear();
		}
	}

	/// <summary>
	/// Builds a fresh group from the id rather than using myGroups, and returns null instead of an
	/// empty list when it has no data.
	/// </summary>
	public List<QuizData> GetGroupQuizData(string groupId)
	{
		QuizGroup group = new QuizGroup(groupId);
		group.GetGroupInfoFromXML();
		if (group.QuizGroupData.Count > 0)
		{
			return group.QuizGroupData;
		}
		return null;
	}
}
