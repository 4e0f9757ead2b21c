/*
 * Keeps a list of exercise records (attributes plus status) and a list of activities, scores each
 * activity from the exercises assigned to it, and turns itself into XML for ActivityXML to write.
 * Static helpers load a controller from the asset file (Load(false)) or the persistent file
 * (Load(true)), replace one exercise's entry, and save. Status reads and writes go through the
 * persistent file, and attribute reads and writes go through the asset file. Save(controller)
 * first rescores the controller's activities. It then merges in old exercises and activities from
 * the asset file that the controller lacks, and hands the result to ActivityXML.Save, which picks
 * the target path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

[System.Serializable]
public class ActivityController
{
	[System.Serializable]
	public class Exercise
	{
		public ExerciseBehaviour.ExerciseAttributes Attribute;
		public ExerciseBehaviour.ExerciseStatus Status;
	}

	public List<Exercise> Exercises = new List<Exercise>();
	public List<Activity> Activities = new List<Activity>();

	public ActivityController()
	{

	}

	public static string defaultActivityName = "Default";
	/// <summary>
	/// Recomputes flags and scores for the activity named activityName from every exercise whose
	/// Attribute.activity equals that name. Example: three exercises with weightRight 1,
	/// weightWrong 0 and weightUnanswer 0, in states ANSWEREDRIGHT, ANSWEREDWRONG and ANSWEREDNONE,
	/// give max 3 and score 1. With passingScore 0.5 the activity is not Passed, since 1 &lt; 1.5.
	/// An activity with no exercises gets 0 of 0, so it is both Aced and Passed.
	/// </summary>
	public void updateActivity(string activityName)
	{
		Activity activity = FindActivityIn(activityName); // it will update this instance data's
		if (activity == null)
		{
			UnifyDebugger.Log("error updateActivity activity not found=" + activityName);
			return;
		}
		var ExercisesinActivity = GetExercisesFromActivity(activityName);

		// Both flags start true and are cleared by the first exercise that fails the check.
		activity.AllExercisesCommitted = true;
		activity.AllExercisesAnswered = true;

		float maxRightScore = 0f;
		float currentScore = 0f;

		foreach (var ids in ExercisesinActivity)
		{
			// Ids with no matching record contribute nothing to either score.
			Exercise ex = FindExerciseIn(ids); 
			if (ex != null)
			{
				// A missing status is created bound to the OnChangeStatus of the scene
				// ExerciseBehaviour with the same id.
				ex.Status = ex.Status ?? new ExerciseBehaviour.ExerciseStatus(FindExercise(ex.Attribute.id).OnChangeStatus, ex.Attribute.id);
				{
					// The maximum counts weightRight for every exercise, whatever its state.
					maxRightScore += ex.Attribute.weightRight;

					if (!ex.Status.IsCommitted) { activity.AllExercisesCommitted = false; }
					// UNANSWERED means no answer at all; ANSWEREDNONE still adds weightUnanswer to
					// the score.
					if (ex.Status.currentState == ExerciseBehaviour.ExerciseState.UNANSWERED) { activity.AllExercisesAnswered = false; }

					if (ex.Status.currentState == ExerciseBehaviour.ExerciseState.ANSWEREDRIGHT) { currentScore += ex.Attribute.weightRight; }
					if (ex.Status.currentState == ExerciseBehaviour.ExerciseState.ANSWEREDWRONG) { currentScore += ex.Attribute.weightWrong; }
					if (ex.Status.currentState == ExerciseBehaviour.ExerciseState.ANSWEREDNONE) { currentScore += ex.Attribute.weightUnanswer; }
				}
			}
		}

		// Aced needs the float sum to equal the maximum exactly.
		activity.Aced = currentScore == maxRightScore;
		// passingScore acts as a fraction of the maximum.
		activity.Passed = currentScore >= maxRightScore * activity.passingScore;

		activity.rightTotalScore = maxRightScore;
		activity.Score = currentScore;
	}

	public Activity GetDefaultActivity()
	{
		return Activities.Find((Activity at) => { return at.activityName == defaultActivityName; });
	}

	/// <summary>
	/// Does nothing when an activity named defaultActivityName already exists, so repeated loads
	/// add at most one.
	/// </summary>
	public void CreateDefaultActivity()
	{
		if (GetDefaultActivity() == null)
		{
			Activity activity = new Activity();
			activity.activityName = defaultActivityName;
			activity.Reset(this);
			UnifyDebugger.Log("Creating Default activity, activities=" + Activities.Count + " exercises=" + Exercises.Count);
			Activities.Add(activity);
		}
	}

	public Exercise FindExerciseIn(string id)
	{
		return Exercises.Find((Exercise at) => { return at.Attribute.id == id; });
	}

	public Activity FindActivityIn(string name)
	{
		return Activities.Find((Activity at) => { return at.activityName == name; });
	}

	/// <summary>
	/// Builds ActivityController &gt; Exercises &gt; Exercise (attribute node, status node) plus
	/// Activities &gt; Activity, which is the layout xmlToActivityController reads back. Every
	/// exercise's Status must be non-null here.
	/// </summary>
	public XmlNode ToXmlNode(XmlDocument xml)
	{
		var controller = xml.CreateElement("ActivityController"); // XmlElement

		var exercisesRoot = xml.CreateElement("Exercises");
		controller.AppendChild(exercisesRoot);

		var activitiesRoot = xml.CreateElement("Activities");
		controller.AppendChild(activitiesRoot);

		foreach (var ex in Exercises)
		{
			var exRootElement = xml.CreateElement("Exercise");
			exercisesRoot.AppendChild(exRootElement);

			var attNode = ex.Attribute.toXmlNode(xml);
			exRootElement.AppendChild(attNode);

			var StatusNode = ex.Status.ToXmlNode(xml);
			exRootElement.AppendChild(StatusNode);
		}
		foreach (var at in Activities)
		{
			var at_node = at.ToXmlNode(xml);
			activitiesRoot.AppendChild(at_node);
		}

		return controller; // implicit converts XmlElenment to XmlNode
	}

	public override string ToString()
	{
		string result = string.Empty;
		// The document only serves as a node factory; the element is never appended to it.
		XmlDocument xml = new XmlDocument();
		result = this.ToXmlNode(xml).OuterXml;
		return result;
	}

	public static ActivityController FromString(string data)
	{
		if (string.IsNullOrEmpty(data))
			return new ActivityController();
		var res = ActivityXML.xmlToActivityController(data);
		return res;
	}

	public List<string> GetActivitiesNames()
	{
		List<string> result = new List<string>();
		foreach (var a in Activities)
		{
			result.Add(a.activityName);
		}
		return result;
	}

	public void RemoveActivity(string activity)
	{
		// When no activity matches, Find yields null and Remove returns false, which takes the
		// not-found branch.
		bool success = Activities.Remove(Activities.Find((Activity at) => { return at.activityName == activity; }));

		if (success)
			UnifyDebugger.Message("removed activity=" + activity);
		else
			UnifyDebugger.Message("couldnt remove: not found activity=" + activity);
	}

	public bool RemoveExercise(string id)
	{
		// Only the first record with this id is removed.
		return Exercises.Remove(Exercises.Find((Exercise att) => { return att.Attribute.id == id; }));
	}

	public void RemoveExercise(ExerciseBehaviour ex)
	{
		Exercises.Remove(Exercises.Find((Exercise att) => { return att.Attribute.id == ex.attributes.id; }));
	}

	/// <summary>
	/// Under LessonPageRoot, inactive objects are included as well. Without that root,
	/// FindObjectsOfType returns active objects only.
	/// </summary>
	public static ExerciseBehaviour[] FindAllExercise()
	{
		ExerciseBehaviour[] ExArray;
		GameObject lessonRoot = GameObject.Find("LessonPageRoot");
		if (lessonRoot == null)
		{
			UnifyDebugger.Log("FindExercise: LessonPageRoot not found");
			ExArray = GameObject.FindObjectsOfType<ExerciseBehaviour>();
		}
		else
		{
			ExArray = lessonRoot.GetComponentsInChildren<ExerciseBehaviour>(true);
		}
		return ExArray;
	}

	public static ExerciseBehaviour FindExercise(string id)
	{
		ExerciseBehaviour[] ExArray = FindAllExercise();
		var result = System.Array.Find<ExerciseBehaviour>(ExArray, (ExerciseBehaviour ex) => { return ex.attributes.id == id; });
		return result;
	}

	/// <summary>
	/// Rebuilds the controller from the scene's exercises, sharing their attribute and status
	/// references, and saves it in the editor only. The second Save runs updateActivity over the
	/// activities merged in by the first, so those activities are scored against the scene's
	/// exercises.
	/// </summary>
	public static void Save()
	{
		if (!Application.isEditor)
		{
			UnifyDebugger.Log("ActivityController cant save: we arent in editor");
			return;
		}

		ExerciseBehaviour[] allExercises = ActivityController.FindAllExercise();

		// An empty scene writes nothing, leaving the stored file untouched.
		if (allExercises.Length == 0)
			return;

		ActivityController activityController = new ActivityController();

		UnifyDebugger.Message("Saving all Exercises and Activities");

		foreach (var ex in allExercises)
		{
			ActivityController.Exercise item = new ActivityController.Exercise();
			item.Attribute = ex.attributes; // copy the reference here
			item.Status = ex.status; // copy the reference
			activityController.Exercises.Add(item);
		}


		ActivityController.Save(activityController);
		ActivityController.Save(activityController);

	}

	/// <summary>
	/// On an id or name clash the entry already in newActivityController wins over the stored one.
	/// </summary>
	public static void Save(ActivityController newActivityController, bool keepOldActivities = true, bool keepOldExercises = true)
	{
		foreach (var at in newActivityController.Activities)
		{
			newActivityController.updateActivity(at.activityName);
		}

		// The merge source is always the asset file, even when the controller came from the
		// persistent file.
		ActivityController oldActivityController = ActivityController.Load(false); // false loads from Ressources, true from persistent

		if (keepOldExercises)
		{
			for (int i = 0; i < oldActivityController.Exercises.Count; i++)
			{
				var oldEx = oldActivityController.Exercises[i];
				if (!newActivityController.Exercises.Exists((Exercise newEx) => { return newEx.Attribute.id == oldEx.Attribute.id; }))
				{
					newActivityController.Exercises.Add(oldEx);
				}
			}
		}

		if (keepOldActivities)
		{
			foreach (Activity oldAt in oldActivityController.Activities)
			{
				if (!newActivityController.Activities.Exists((Activity newAt) => { return oldAt.activityName == newAt.activityName; }))
				{
					newActivityController.Activities.Add(oldAt);
				}
			}
		}

		ActivityXML.Save(newActivityController);

	}

	public static ActivityController Load(bool loadFromPersistent = false)
	{
		ActivityController loadedController;
		if (loadFromPersistent)
		{
			loadedController = ActivityXML.Load(ActivityXML.GetActivitiesPersistentPathXML);
		}
		else
		{
			loadedController = ActivityXML.Load(ActivityXML.GetActivitiesAssetPathXML);
		}
		return loadedController;
	}

	/// <summary>
	/// Missing attributes are rebuilt from the component guid. The status is then taken from the
	/// persistent file, and the callback is rebound because xmlToStatus creates statuses with a
	/// null callback.
	/// </summary>
	public static void ReadStatus(ExerciseBehaviour ex)
	{
		UnifyDebugger.Log("ReadStatus ex=" + ex.identifier);

		if (ex.attributes == null)
		{
			UnifyDebugger.Log("ReadStatus with attribute null!");
			ex.attributes = new ExerciseBehaviour.ExerciseAttributes(ex.myComponent.guid.ToString(), ex.identifier);
			ex.attributes.id = ex.myComponent.guid.ToString();
			ex.attributes.identifier = ex.identifier;
		}

		var controller = ActivityController.Load(true); // "statuses are not in RAM!
		var ex_att = controller.Exercises.Find((Exercise exx) => { return exx.Attribute.id == ex.attributes.id; });
		if (ex_att == null)
		{
			UnifyDebugger.Log("didnt find ex id to read status");
			return;
		}
		ex.status = ex_att.Status;
		ex.status.OnChangeCallBack = ex.OnChangeStatus;
	}

	public static void SaveStatus(ExerciseBehaviour ex)
	{
		UnifyDebugger.Log("SaveStatus ex=" + ex.identifier);

		var controller = ActivityController.Load(true); // true dynamically Loads from persistent!
		// Every entry with this id is dropped before the current one is added, so the saved list
		// holds one entry per id.
		controller.Exercises.RemoveAll((Exercise exx) => { return exx.Attribute.id == ex.attributes.id; });

		var exerciseData = new ActivityController.Exercise();
		exerciseData.Attribute = ex.attributes;
		exerciseData.Status = ex.status;

		controller.Exercises.Add(exerciseData);

		ActivityController.Save(controller);
	}

	/// <summary>
	/// Reads from the asset file and keeps the behaviour's own identifier over the stored one.
	/// ex.attributes must already be set.
	/// </summary>
	public static void ReadAttributes(ExerciseBehaviour ex)
	{
		UnifyDebugger.Log("ReadAttributes ex=" + ex.identifier);

		var controller = ActivityController.Load(false);
		var exerciseInFile = controller.FindExerciseIn(ex.attributes.id);

		if (exerciseInFile == null)
		{
			return;
		}

		ex.attributes = exerciseInFile.Attribute;
		ex.attributes.identifier = ex.identifier;
	}

	public static void SaveAttributes(ExerciseBehaviour ex)
	{
		// Ensures a status exists, since ToXmlNode serializes Status for every exercise.
		if (ex.status == null)
		{
			ex.status = new ExerciseBehaviour.ExerciseStatus(ex.OnChangeStatus, ex.myComponent.guid.ToString());
		}

		UnifyDebugger.Log("SaveAttributes ex=" + ex.identifier);
		var controller = ActivityController.Load(false);
		var tmp_ex = controller.FindExerciseIn(ex.attributes.id);

		if (tmp_ex != null)
			controller.Exercises.Remove(tmp_ex);

		var exerciseData = new ActivityController.Exercise();
		exerciseData.Attribute = ex.attributes;
		exerciseData.Status = ex.status;

		controller.Exercises.Add(exerciseData);

		ActivityController.Save(controller);
	}

	/// <summary>
	/// Renames only the activity field of scene exercises; the controller's lists are untouched.
	/// </summary>
	public static void resetActivityNameExercises(string oldname, string newname)
	{
		List<ExerciseBehaviour> affectedExercises = FindAllExercise().Where((ExerciseBehaviour ex) => { return ex.attributes.activity == oldname; }).ToList();
		foreach (var ex in affectedExercises)
		{
			ex.attributes.activity = newname;
		}
	}

	/// <summary>
	/// Replaces any activity with the same name; the new one goes to the end of the list.
	/// </summary>
	public void SetActivity(Activity activity)
	{
		UnifyDebugger.Log("SetActivity activity=" + activity.activityName);
		Activity old = FindActivityIn(activity.activityName);

		if (old != null)
		{
			UnifyDebugger.Log("SetActivity: updating  activity=" + activity.activityName);
			Activities.Remove(old);
		}

		Activities.Add(activity);
	}

	public List<string> GetExercisesFromActivity(string activity)
	{
		var result = new List<string>();
		foreach (var ex in Exercises)
		{
			if (ex.Attribute.activity == activity)
			{
				result.Add(ex.Attribute.id);
			}
		}
		return result;
	}
}
