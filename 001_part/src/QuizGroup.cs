/*
 * Groups quizzes by guid, giving each a weight, and moves that grouping to and from XML nodes
 * through the XmlNode constructor and GetGroupNode. Scene lookups find a root object by name and
 * match the guids of QuizComponent and WrittenQuestionComponent against QuizesInfo, either to lock
 * the group's members or to list them. GetGroupInfoFromXML separately loads this group's saved
 * answers from a per-package answers file into QuizGroupData, which GetQuizData then searches by
 * quiz id.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using TouchScript;
using System.Linq;
using System;
using System.Globalization;

public class QuizGroup {
	private string guid = string.Empty;
	public string _id;
	/// <summary>
	/// Dictionary.Add is used both in AddComponent and when loading XML, so a duplicate guid throws
	/// ArgumentException.
	/// </summary>
	public Dictionary<string, float> QuizesInfo; //guid, weight
	public bool locked;
	public bool previousLocked; //used by the editor to determine if groups should be locked
	public enum GroupState { UNANSWERED, ACED, PASSED, FAILED }
	public GroupState state;

	/// <summary>
	/// The first read while the field is null or empty creates a new guid and stores it, so later
	/// reads and GetGroupNode return the same value.
	/// </summary>
	public string Guid => (guid == null || guid == string.Empty) ? (guid = System.Guid.NewGuid().ToString()) : guid;
	public float PassingScore = 0.5f; //as a percentage
	public float CurrentScore;
	/// <summary>
	/// Assigning exactly "default" is ignored, so QuizGroup("default") leaves the id null.
	/// </summary>
	public string id {
		get { return _id; }
		set {
			if(!string.Equals(value, "default")){
				_id = value;
			}
		}
	}

	//data
	public DateTime groupTimestamp;
	public List<QuizData> QuizGroupData = new List<QuizData>();

	/// <summary>
	/// The package prefix keeps saved answers apart per package, falling back to "Editor" when none
	/// is loaded. That gives persistentDataPath +
	/// "/UserData/Editor/QuizesAndQuestions/answers.xml".
	/// </summary>
	string notebookPrefix => AppController.CurrentPackage == null ? "Editor" : AppController.CurrentPackage.data.prefix;

	/// Diretório para user data dos quizes da aplicação.
	string componentPersistentFolder => Application.persistentDataPath + "/UserData/" + notebookPrefix + "/QuizesAndQuestions/";

	/// Arquivo de estados dos quizes 
	string answersXML => componentPersistentFolder + "answers.xml";

	public QuizGroup(string groupName) {
		id = groupName;
		QuizesInfo = new Dictionary<string, float>();
	}

	/// <summary>
	/// The id and passScore attributes must be present, as must a weight on every child node, or a
	/// NullReferenceException is thrown. Commas are replaced before invariant parsing, so "0,5" and
	/// "0.5" both give 0.5. This matches GetGroupNode, which writes with the current culture.
	/// </summary>
	public QuizGroup(XmlNode myNode) {
		id = myNode.Attributes.GetNamedItem("id").Value;
		if(myNode.Attributes.GetNamedItem("guid") != null)
			guid = myNode.Attributes.GetNamedItem("guid").Value;
		else
			UnifyDebugger.Log("loading from xml: guid missing");
		// previousLocked copies the loaded value so the two start equal; when the attribute is
		// absent both stay false.
		if(myNode.Attributes.GetNamedItem("locked") != null) {
			locked = bool.Parse(myNode.Attributes.GetNamedItem("locked").Value);
			previousLocked = locked;
		}
		var passAtt = myNode.Attributes.GetNamedItem("passScore");
		PassingScore = float.Parse(passAtt.Value.Replace(',', '.'), CultureInfo.InvariantCulture);

		QuizesInfo = new Dictionary<string, float>();
		foreach(XmlNode quiz in myNode.ChildNodes) {
			var weightAtt = quiz.Attributes.GetNamedItem("weight");

			QuizesInfo.Add(quiz.InnerText, float.Parse(weightAtt.Value.Replace(',', '.'), CultureInfo.InvariantCulture));
		}
		// This runs after QuizesInfo is filled, so matching scene quizzes are linked back to this
		// group. If no scene root exists yet, nothing is linked.
		var quizes = GetGroupActiveQuizes();
		foreach(var quiz in quizes) {
			quiz.groupId = id;
			quiz.myGroup = this;
		}
	}

	/// <summary>
	/// Writes the same attributes and guid/weight children that the XmlNode constructor reads,
	/// except locked. Reading Guid here creates and keeps a guid if none was loaded.
	/// </summary>
	public XmlNode GetGroupNode(XmlDocument myDoc) {
		var myNode = myDoc.CreateElement("group");
		var att = myDoc.CreateAttribute("id");
		var guidAtt = myDoc.CreateAttribute("guid");

		att.Value = id;
		guidAtt.Value = Guid;

		myNode.Attributes.Append(guidAtt);
		myNode.Attributes.Append(att);

		var passAtt = myDoc.CreateAttribute("passScore");
		passAtt.Value = this.PassingScore.ToString();
		myNode.Attributes.Append(passAtt);

		foreach(var quiz in QuizesInfo) {
			var childNode = myDoc.CreateElement("guid");
			childNode.InnerText = quiz.Key;
			
			var weightAtt = myDoc.CreateAttribute("weight");
			weightAtt.Value = quiz.Value.ToString();

			childNode.Attributes.Append(weightAtt);
			myNode.AppendChild(childNode);
		}
		return myNode;
	}

	/// <summary>
	/// Unlike RemoveComponent, this does not save.
	/// </summary>
	public void AddComponent(string newGUID, float newWeight) {
		QuizesInfo.Add(newGUID, newWeight);
	}

	/// <summary>
	/// Removing an absent guid changes nothing but still triggers a save.
	/// </summary>
	public void RemoveComponent(string guid) {
		QuizesInfo.Remove(guid);
		QuizGroupsManager.instance.SaveXML();
	}

	/// <summary>
	/// locked is set before the scene lookup, so the flag changes even when no root is found. The
	/// true argument includes inactive children.
	/// </summary>
	public void LockQuizes() {
		previousLocked = locked;
		locked = true;
		var rootObject = GameObject.Find("MasterRoot(Clone)");
		if(rootObject == null)
			rootObject = GameObject.Find("LessonPageRoot");
		if(rootObject == null) {
			UnifyDebugger.Log("Warning: MasterRoot couldn't be found, unable to lock active quizes");
			return;
		}
		var quizes = rootObject.GetComponentsInChildren<QuizComponent>(true);
		var writtenQs = rootObject.GetComponentsInChildren<WrittenQuestionComponent>(true);

		foreach(var quiz in quizes)
			if(QuizesInfo.ContainsKey(quiz.guid))
				quiz.LockQuiz();

		foreach(var quiz in writtenQs)
			if(QuizesInfo.ContainsKey(quiz.guid))
				quiz.LockQuiz();
	}

	/// <summary>
	/// FindObjectsOfType searches the whole scene but skips inactive objects, unlike
	/// GetGroupActiveQuizes.
	/// </summary>
	public List<QuizComponent> GetGroupActiveQuizes2() {
		var components = new List<QuizComponent>();
		var allComponents = UnityEngine.Object.FindObjectsOfType<QuizComponent>();
		for(int i = 0; i < allComponents.Length; i++) {
			if(QuizesInfo.ContainsKey(allComponents[i].guid))
				components.Add(allComponents[i]);
		}
		return components;
	}

	/// <summary>
	/// Tries "MasterRoot(Clone)" first, then "LessonPageRoot", and returns an empty list if neither
	/// exists; inactive quizzes are included.
	/// </summary>
	public List<QuizComponent> GetGroupActiveQuizes() {
		var components = new List<QuizComponent>();
		var rootObject = GameObject.Find("MasterRoot(Clone)");
		if(rootObject == null)
			rootObject = GameObject.Find("LessonPageRoot");
		if(rootObject == null) {
			UnifyDebugger.Log("Warning: MasterRoot couldn't be found, unable to lock active quizes");
			return components;
		}
		var quizes = rootObject.GetComponentsInChildren<QuizComponent>(true);
		for(int i = 0; i < quizes.Length; i++) {
			if(QuizesInfo.ContainsKey(quizes[i].guid))
				components.Add(quizes[i]);
		}
		return components;
	}

    public List<WrittenQuestionComponent> GetGroupActiveQuestions()
    {
        var components = new List<WrittenQuestionComponent>();
        var rootObject = GameObject.Find("MasterRoot(Clone)");
        if (rootObject == null)
            rootObject = GameObject.Find("LessonPageRoot");
        if (rootObject == null)
        {
            UnifyDebugger.Log("Warning: MasterRoot couldn't be found, unable to lock active quizes");
            return components;
        }
        var quizes = rootObject.GetComponentsInChildren<WrittenQuestionComponent>(true);
        for (int i = 0; i < quizes.Length; i++)
        {
            if (QuizesInfo.ContainsKey(quizes[i].guid))
                components.Add(quizes[i]);
        }
        return components;
    }

    /// <summary>
    /// For example, weights 1, 2 and 0.5 give 3.5; an empty group gives 0.
    /// </summary>
    public float GetTotalWeight() {
		float weight = 0;

		foreach(var q in this.QuizesInfo) {
			weight += q.Value;
		}

		return weight;
	}

	public int GetQuizCount() {
		return this.QuizesInfo.Count;
	}

	public string GetGroupTimeString() {
		return this.groupTimestamp.ToString("yyyy-MM-dd HH:mm:ss.fff");
	}

    /// <summary>
    /// Records are appended without clearing QuizGroupData, so each call adds another copy of every
    /// quiz found.
    /// </summary>
    public void GetGroupInfoFromXML() {
		if(!QuizComponent.CheckFileExists(answersXML)) return;
		var document = QuizComponent.ReadFile(answersXML);
		XmlNode groupNode;
		// Outside the editor the query also requires a matching pkg attribute; in the editor any
		// Questions root matches.
		if(!Application.isEditor) {
			groupNode = document.SelectSingleNode("/Questions[@pkg=\"" + AppController.CurrentPackage.data.prefix + "\"]/Group[@name=\"" + this.id + "\"]");
		} else {
			groupNode = document.SelectSingleNode("/Questions/Group[@name=\"" + this.id + "\"]");
		}
		if(groupNode == null) { return; }
		XmlNodeList quizNodes = groupNode.SelectNodes("./Quiz");
		foreach(XmlNode quizChild in quizNodes) {
			QuizData quizData = new QuizData();
			XmlAttribute attribute = (XmlAttribute)quizChild.Attributes.GetNamedItem("id");
			quizData.id = attribute == null ? string.Empty : attribute.Value;
			attribute = (XmlAttribute)quizChild.Attributes.GetNamedItem("state");
			// "CORRECT" maps to 1, "INCORRECT" to 2 and any other text to 0; without the
			// attribute, status keeps its default of 0.
			if(attribute != null) {
				if(string.Equals(attribute.Value, "CORRECT")) {
					quizData.status = 1;
				} else if(string.Equals(attribute.Value, "INCORRECT")) {
					quizData.status = 2;
				} else {
					quizData.status = 0;
				}
			}
			attribute = (XmlAttribute)quizChild.Attributes.GetNamedItem("version");
			quizData.versao_pergunta = attribute == null ? -1 : int.Parse(attribute.Value);
			// Every Quiz node must have an Answers child, since its attributes are read without a
			// null check. Missing attributes become an empty string or -1.
			XmlNode answerNode = quizChild.SelectSingleNode("./Answers");
			attribute = (XmlAttribute)answerNode.Attributes.GetNamedItem("id");
			quizData.id_resposta = attribute == null ? string.Empty : attribute.Value;
			attribute = (XmlAttribute)answerNode.Attributes.GetNamedItem("version");
			quizData.versao_resposta = attribute == null ? -1 : int.Parse(attribute.Value);
			attribute = (XmlAttribute)answerNode.Attributes.GetNamedItem("timestamp");
			quizData.respondida_em = attribute == null ? string.Empty : attribute.Value;
			QuizGroupData.Add(quizData);
		}
    }


	/// <summary>
	/// Returns the first record whose id matches exactly, or null.
	/// </summary>
	public QuizData GetQuizData(string quizId) {
		return this.QuizGroupData.FirstOrDefault(q => string.Equals(q.id, quizId));
	}
}
