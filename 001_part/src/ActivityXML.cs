/*
 * Locates, reads and writes the activity XML and rebuilds ActivityController, Activity, attribute
 * and status objects from it. There are two locations: an asset file under Unify/Resources, read
 * through Resources.Load while playing, and a persistent file under the user's notebook folder. In
 * a web player outside the editor, files are stored in PlayerPrefs keyed by path. Save writes to
 * the persistent path while playing and to the asset path otherwise. Each parser walks child
 * elements by name, keeps constructor defaults for absent ones and logs unknown ones.
 */
using System.Xml;
using UnityEngine;

public class ActivityXML
{
	#region FileReading
	/// <summary>
	/// Name without extension, used both as the Resources.Load key and in the asset path.
	/// </summary>
	private static string ActivityXmlNameFile = "Activities";

	public static string GetActivitiesPersistentPathXML // linux, mac windows: direct write=yes!
	{
		// Each access goes through componentPersistentFolder, which creates the folder if it is
		// missing.
		get { return componentPersistentFolder + "Activities.xml"; }
	}
	public static string GetActivitiesAssetPathXML
	{
		get { return GetActivitiesAssetDirectory + ActivityXmlNameFile + ".xml"; }
	}
	private static string GetActivitiesAssetDirectory
	{
		get { return Application.dataPath + "/Unify/Resources/"; } // on editor this is directly read and saved
	}
	private static string componentPersistentFolder // MUST BE FILE.xml if will save to file system
	{
		get
		{
			// With no current package the prefix is "Editor", giving persistentDataPath +
			// "/UserData/Editor/Activities/".
			string folder = Application.persistentDataPath + "/UserData/" + notebookPrefix + "/Activities/";
			if (!CheckDirectoryExists(folder))
			{
				UnifyDebugger.Message("activity directory not found creating one=" + folder);
				CreateDirectory(folder);
			}
			return folder;
		}
	}

	private static string notebookPrefix
	{
		get { if (AppController.CurrentPackage == null) return "Editor";  else return AppController.CurrentPackage.data.prefix; }
	}
	#endregion

	#region ToXmlStaff

	/// <summary>
	/// The controller's XML text is reparsed into a document so SaveFile can write it with
	/// MasterData.m_sXMLSettings. An empty string is logged and nothing is written.
	/// </summary>
	public static void Save(ActivityController controller)
	{

		string result = controller.ToString();

		XmlDocument xml = new XmlDocument();
		if (string.IsNullOrEmpty(result))
		{
			UnifyDebugger.Log("error on saving : ACtivityController returns empty string exs=" + controller.Exercises.Count + " ats=" + controller.Activities.Count);
			return;
		}
		else
			xml.LoadXml(result);

		string path = string.Empty;
		if (Application.isPlaying)
			path = GetActivitiesPersistentPathXML;
		else
			path = GetActivitiesAssetPathXML;

		SaveFile(path, xml);
	}
	#endregion

	#region FromXmlStaff

	/// <summary>
	/// Loads by default "Activities.xml". give a custom path to load custom path
	/// </summary>
	/// <param name="path">if empty, "Activities.xml" is loaded</param>
	/// <returns>the controller</returns>
	public static ActivityController Load(string path = "")
	{
		// An empty path means the asset file. A missing or empty file yields an empty document
		// whose OuterXml is empty, so FromString returns a fresh controller. Every result then has
		// the default activity.
		XmlDocument xmlDoc = new XmlDocument();
		if (path == string.Empty)
			path = GetActivitiesAssetPathXML;

		ActivityController loadedController = new ActivityController();

		xmlDoc = ReadFile(path);
		string outXML = xmlDoc.OuterXml;
		loadedController = ActivityController.FromString(outXML);

		loadedController.CreateDefaultActivity(); // has a few conditions

		return loadedController;
	}

	public static ActivityController xmlToActivityController(string xmlActivityController)
	{
		var xmldoc = new XmlDocument();
		// A null resolver keeps the parser from fetching external DTDs or entities.
		xmldoc.XmlResolver = null;
		if (string.IsNullOrEmpty(xmlActivityController))
			return new ActivityController();

		try { xmldoc.LoadXml(xmlActivityController); }
		catch (XmlException error)
		{
			UnifyDebugger.Log("error on load activity xml=" + xmlActivityController + "error=" + error.Message);
			return new ActivityController();
		}

		ActivityController activityController = new ActivityController();

		var rootNode = xmldoc.SelectSingleNode("/ActivityController");

		// These XPaths are absolute, so they match from the document root whatever node they are
		// called on.
		XmlNodeList exercisesNodes = rootNode.SelectNodes("/ActivityController/Exercises/Exercise");
		XmlNodeList activitiesNodes = rootNode.SelectNodes("/ActivityController/Activities/Activity");

		foreach (XmlNode ex in exercisesNodes)
		{
			// Each Exercise element is expected to contain Attribute and Status children.
			XmlNode att_node = ex.SelectSingleNode("./Attribute");
			XmlNode status_node = ex.SelectSingleNode("./Status");

			var Att = xmlToAttribute(att_node.OuterXml);
			var Status = xmlToStatus(status_node.OuterXml);

			var data = new ActivityController.Exercise();
			data.Attribute = Att;
			data.Status = Status;

			activityController.Exercises.Add(data);
		}
		foreach (XmlNode a in activitiesNodes)
		{
			var at = xmlToActivity(a.OuterXml);
			activityController.Activities.Add(at);
		}

		return activityController;
	}

	/// <summary>
	/// A parse failure is only logged, and reading continues on the empty document. The input is an
	/// element's OuterXml with no declaration, so FirstChild is that element.
	/// </summary>
	public static Activity xmlToActivity(string xmlActivity)
	{
		XmlDocument xmldoc = new XmlDocument();
		try { xmldoc.LoadXml(xmlActivity); }
		catch (XmlException error)
		{
			UnifyDebugger.Log("error on load activity xml=" + xmlActivity + "error=" + error.Message);
		}

		Activity activity = new Activity();

		var rootNode = xmldoc.FirstChild;

		foreach (XmlNode node in rootNode.ChildNodes)
		{
			switch (node.Name)
			{
				case "activityName": activity.activityName = node.InnerText ?? string.Empty; break;
				case "passingScore": activity.passingScore = Parser.ParseFloat(node.InnerText); break;
				case "lockAfterCommit": activity.lockAfterCommit = Parser.ParseBool(node.InnerText); break;
				case "lockAfterAllExercisesCommitted": activity.lockAfterAllExercisesCommitted = Parser.ParseBool(node.InnerText); break;
				case "autoComplete": activity.autoComplete = Parser.ParseBool(node.InnerText); break;
				case "CommitIncompleteActivity": activity.CommitIncompleteActivity = Parser.ParseBool(node.InnerText); break;
				case "isCommitted": activity.isCommitted = Parser.ParseBool(node.InnerText); break;
				case "isLocked": activity.isLocked = Parser.ParseBool(node.InnerText); break;
				// Timestamps use Activity.formatTimeStamp; an unparsable value becomes
				// DateTime.MinValue.
				case "timeStampAllCommited": activity.timeStampAllCommited = Parser.ParseDate(node.InnerText, Activity.formatTimeStamp); break;
				case "timeStampAllAnswered": activity.timeStampAllAnswered = Parser.ParseDate(node.InnerText, Activity.formatTimeStamp); break;
				case "timeStampActivityCommitted": activity.timeStampActivityCommitted = Parser.ParseDate(node.InnerText, Activity.formatTimeStamp); break;
				case "Aced": activity.Aced = Parser.ParseBool(node.InnerText); break;
				case "Passed": activity.Passed = Parser.ParseBool(node.InnerText); break;
				case "Score": activity.Score = Parser.ParseFloat(node.InnerText); break;
				case "rightTotalScore": activity.rightTotalScore = Parser.ParseFloat(node.InnerText); break;
				case "AllExercisesCommitted": activity.AllExercisesCommitted = Parser.ParseBool(node.InnerText); break;
				case "AllExercisesAnswered": activity.AllExercisesAnswered = Parser.ParseBool(node.InnerText); break;
				default: UnifyDebugger.Log("node not considered on reading name=" + node.Name); break;
			}

		}

		return activity;
	}

	public static ExerciseBehaviour.ExerciseAttributes xmlToAttribute(string xmlAttributes)
	{
		XmlDocument xmldoc = new XmlDocument();
		try { xmldoc.LoadXml(xmlAttributes); }
		catch (XmlException error)
		{
			UnifyDebugger.Log("error on load activity xml=" + xmlAttributes + "error=" + error.Message);
		}

		// Starts with empty id and identifier, which remain when those elements are absent.
		var att = new ExerciseBehaviour.ExerciseAttributes(string.Empty, string.Empty);

		var rootNode = xmldoc.FirstChild;
		foreach (XmlNode node in rootNode.ChildNodes)
		{
			switch (node.Name)
			{
				case "identifier": att.identifier = node.InnerText ?? string.Empty; break;
				case "id": att.id = node.InnerText ?? string.Empty; break;
				case "weightRight": att.weightRight = Parser.ParseFloat(node.InnerText); break;
				case "weightWrong": att.weightWrong = Parser.ParseFloat(node.InnerText); break;
				case "weightUnanswer": att.weightUnanswer = Parser.ParseFloat(node.InnerText); break;
				case "lockOnCommit": att.lockOnCommit = Parser.ParseBool(node.InnerText); break;
				case "lockOnAnswer": att.lockOnAnswer = Parser.ParseBool(node.InnerText); break;
				case "autoComplete": att.autoComplete = Parser.ParseBool(node.InnerText); break;
				case "activity": att.activity = node.InnerText; break;
				default: UnifyDebugger.Log("xmlToAttribute: node not considered on reading name=" + node.Name); break;
			}
		}
		return att;
	}

	public static ExerciseBehaviour.ExerciseStatus xmlToStatus(string xmlStatus)
	{
		XmlDocument xmldoc = new XmlDocument();
		try { xmldoc.LoadXml(xmlStatus); }
		catch (XmlException error)
		{
			UnifyDebugger.Log("error on load activity xml=" + xmlStatus + "error=" + error.Message);
		}

		// The callback starts null; ReadStatus rebinds it after loading.
		var status = new ExerciseBehaviour.ExerciseStatus(null, string.Empty);

		var rootNode = xmldoc.FirstChild;
		foreach (XmlNode node in rootNode.ChildNodes)
		{
			switch (node.Name)
			{
				case "id": status.id = node.InnerText; break;
				// Enum names match case-insensitively, and an unknown name yields the enum's
				// default.
				case "currentState": status.currentState = Parser.ParseEnum<ExerciseBehaviour.ExerciseState>(node.InnerText); break;
				case "IsLocked": status.IsLocked = Parser.ParseBool(node.InnerText); break;
				case "IsCommitted": status.IsCommitted = Parser.ParseBool(node.InnerText); break;
				case "answeredTimeStamp": status.answeredTimeStamp = Parser.ParseDate(node.InnerText, Activity.formatTimeStamp); break;
				case "commitedTimeStamp": status.commitedTimeStamp = Parser.ParseDate(node.InnerText, Activity.formatTimeStamp); break;
				default: UnifyDebugger.Log("xmlToStatus: node not considered on reading name=" + node.Name); break;
			}
		}

		return status;
	}
	#endregion

	#region AuxFunctions
	public static void AddChild(XmlDocument xml, XmlNode parent, string name, string value)
	{
		var child = xml.CreateElement(name);
		child.InnerText = value;
		parent.AppendChild(child);
	}

	/// <summary>
	/// While playing, the asset path is read from Resources by name, so the file system is not
	/// consulted. Other paths return an empty document when missing and read from PlayerPrefs in a
	/// web player outside the editor.
	/// </summary>
	public static XmlDocument ReadFile(string xmlPath)
	{

		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
		string xmlString = string.Empty;
		if (Application.isPlaying && xmlPath == GetActivitiesAssetPathXML) // direct read on asset
		{
			xmlString = Resources.Load<TextAsset>(ActivityXmlNameFile).text;
		}
		else
		{
			if (CheckFileExists(xmlPath) == false)
			{
				UnifyDebugger.Log("file do not exists");
				return xmlDoc;
			}
			if (Application.isWebPlayer && !Application.isEditor)
			{
				xmlString = PlayerPrefs.GetString(xmlPath, string.Empty);
			}
			else
			{
				xmlString = IDEFileUtil.ReadAllText(xmlPath, MasterData.m_sXMLSettings.Encoding);
			}
		}


		// An empty string is not loaded, since LoadXml would throw on it.
		if (!string.IsNullOrEmpty(xmlString))
		{
			xmlDoc.LoadXml(xmlString);
		}
		else
		{
			UnifyDebugger.Log("xml string loaded is null or empty");
		}
		return xmlDoc;
	}

	public static void SaveFile(string xmlPath, XmlDocument documentXml)
	{
		// Writes to disk everywhere except a web player outside the editor, which stores the text
		// in PlayerPrefs with the path as key.
		if (!Application.isWebPlayer || Application.isEditor)
		{
			using(XmlWriter xmlWriter = XmlWriter.Create(xmlPath, MasterData.m_sXMLSettings))
			{
				documentXml.Save(xmlWriter);
			}
		}
		else
		{
			PlayerPrefs.SetString(xmlPath, documentXml.OuterXml);
		}
	}

	public static bool CheckFileExists(string xmlPath)
	{
		if (Application.isWebPlayer && !Application.isEditor)
			return PlayerPrefs.HasKey(xmlPath);
		return IDEFileUtil.FileExists(xmlPath);
	}

	public static bool CheckDirectoryExists(string xmlPath)
	{
		// A web player reports every directory as present, so CreateDirectory is never reached
		// there.
		if (Application.isWebPlayer && !Application.isEditor)
			return true;
		else
			return IDEFileUtil.DirectoryExists(xmlPath);
	}

	public static void CreateDirectory(string xmlPath)
	{
		if (!Application.isWebPlayer || Application.isEditor)
		{
			IDEFileUtil.CreateDirectory(xmlPath);
		}
	}

	public static void DeleteFile(string xmlPath)
	{
		if (!Application.isWebPlayer || Application.isEditor)
			IDEFileUtil.FileDelete(xmlPath);
		else
			PlayerPrefs.DeleteKey(xmlPath);
	}
	#endregion
}
