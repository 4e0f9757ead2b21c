/*
 * Holds the settings and progress of one activity: its scoring rules, lock and commit flags,
 * timestamps and results. Reset clears the progress fields and then resets the status of every
 * exercise in the given controller whose activity matches activityName. ToXmlNode writes each
 * field as a child element of an Activity element. ToString wraps that element in a fresh
 * XmlDocument to get its markup. FromString turns such text back into an instance, or into a
 * default one when the text is null or empty.
 */
using System;
using UnityEngine;
using System.Xml;


// Model object for Activities

public class Activity {
    public string activityName;
    public float passingScore;
    public bool lockAfterCommit;
    public bool lockAfterAllExercisesCommitted;
    public bool autoComplete;
    public bool CommitIncompleteActivity;
    public bool isCommitted;
    public bool isLocked;
    public DateTime timeStampAllCommited;
    public DateTime timeStampAllAnswered;
    public DateTime timeStampActivityCommitted;
    public bool Aced;
    public bool Passed;
    public float Score;
    public float rightTotalScore;
    public bool AllExercisesCommitted;
    public bool AllExercisesAnswered;

    /// <summary>
    /// Shared by all instances and used for all three timestamps: four-digit year, 24-hour clock
    /// and three-digit milliseconds. Because it is static and writable, changing it changes how
    /// every later ToXmlNode call writes times.
    /// </summary>
    public static string formatTimeStamp = "yyyy-MM-dd HH:mm:ss.fff";

    /// <summary>
    /// Clears the activity's own state first, then resets the status of each of its exercises
    /// using the component found by its id.
    /// </summary>
    public void Reset(ActivityController activityController) {
        UnifyDebugger.Log("Reseting activity=" + activityName);
        this.isCommitted = false;
        this.isLocked = false;
        // new DateTime() is DateTime.MinValue, so a reset timestamp is still written out in full
        // by ToXmlNode rather than left empty.
        this.timeStampAllCommited = new DateTime();
        this.timeStampAllAnswered = new DateTime();
        this.timeStampActivityCommitted = new DateTime();
        this.Aced = false;
        this.Passed = false;
        this.Score = 0;
        this.AllExercisesAnswered = false;
        this.AllExercisesCommitted = false;
        this.rightTotalScore = 0;
        UnifyDebugger.Log("Reseting exercises from activity=" + activityName);
        foreach (var exercise in activityController.Exercises) {
            // Exercises of other activities are skipped; the match is an exact, case-sensitive
            // comparison with activityName.
            if (exercise.Attribute.activity != activityName) continue;
            var component = ActivityController.FindExercise(exercise.Attribute.id);
            exercise.Status.Reset(component);
        }
    }

    public XmlNode ToXmlNode(XmlDocument xml) {
        // Write activity values
        XmlNode activityXml = xml.CreateElement("Activity");
        // The element becomes the document's root, so the document passed in must not have a root
        // yet; a second call on the same document throws, which is why ToString builds a new
        // document on each call.
        xml.AppendChild(activityXml);
        // activityName must be set before serializing, since ToString is called on it directly.
        // Booleans below are written as True or False.
        ActivityXML.AddChild(xml, activityXml, "activityName", activityName.ToString());
        ActivityXML.AddChild(xml, activityXml, "passingScore", passingScore.ToString());
        ActivityXML.AddChild(xml, activityXml, "lockAfterCommit", lockAfterCommit.ToString());
        ActivityXML.AddChild(xml, activityXml, "lockAfterAllExercisesCommitted", lockAfterAllExercisesCommitted.ToString());
        ActivityXML.AddChild(xml, activityXml, "autoComplete", autoComplete.ToString());
        ActivityXML.AddChild(xml, activityXml, "CommitIncompleteActivity", CommitIncompleteActivity.ToString());
        ActivityXML.AddChild(xml, activityXml, "isCommitted", isCommitted.ToString());
        ActivityXML.AddChild(xml, activityXml, "isLocked", isLocked.ToString());
        ActivityXML.AddChild(xml, activityXml, "timeStampAllCommited", timeStampAllCommited.ToString(formatTimeStamp));
        ActivityXML.AddChild(xml, activityXml, "timeStampAllAnswered", timeStampAllAnswered.ToString(formatTimeStamp));
        ActivityXML.AddChild(xml, activityXml, "timeStampActivityCommitted", timeStampActivityCommitted.ToString(formatTimeStamp));
        ActivityXML.AddChild(xml, activityXml, "Aced", Aced.ToString());
        ActivityXML.AddChild(xml, activityXml, "Passed", Passed.ToString());
        ActivityXML.AddChild(xml, activityXml, "Score", Score.ToString());
        ActivityXML.AddChild(xml, activityXml, "rightTotalScore", rightTotalScore.ToString());
        ActivityXML.AddChild(xml, activityXml, "AllExercisesCommitted", AllExercisesCommitted.ToString());
        ActivityXML.AddChild(xml, activityXml, "AllExercisesAnswered", AllExercisesAnswered.ToString());

        return activityXml;
    }

    public override string ToString() {
        string result = string.Empty;
        XmlDocument xml = new XmlDocument();
        result = ToXmlNode(xml).OuterXml;
        return result;
    }

    public static Activity FromString(string data) {
        // Null or empty text gives an Activity with all fields at their defaults instead of
        // failing.
        if (string.IsNullOrEmpty(data)) {
            return new Activity();
        }
        return ActivityXML.xmlToActivity(data);
    }
}
