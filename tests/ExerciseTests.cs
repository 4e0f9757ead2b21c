/*
 * Exercises and activities are scored and persisted here. Each test builds an Activities.xml
 * string from the Exercise, Activity and ActivitiesXml helpers, and StartBook registers it as the
 * Resources asset and puts a question for each id on the first page. Live then finds each exercise
 * on the open page by id. Tests answer and commit through the exercises, then check events,
 * exercise state, and scores read back through ActivityController.Load(true) or from the saved
 * XML. Logged exceptions are collected throughout and must stay empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// Exercises and activities: ExerciseBehaviour on components in the first page's bundle of the
// sample book, scored and kept by ActivityController/ActivityXML in
// <persistentDataPath>/UserData/<prefix>/Activities/Activities.xml, seeded from the Resources
// Activities.xml that the authoring editor writes.
public class ExerciseTests : EngineTest
{
    /// <summary>
    /// Filled from the log from construction on; every test ends by asserting it is empty.
    /// </summary>
    readonly List<string> exceptions;

    public ExerciseTests()
    {
        // The flag is static, so it is set false for every test rather than carried over from an
        // earlier one.
        ExerciseBehaviour.initializedFromResourcesFolder = false;
        exceptions = RecordLog(LogType.Exception);
    }

    [Fact]
    public void AnAnsweredAndCommittedExerciseIsScoredSavedToActivitiesXmlAndRestoresLocked()
    {
        // With the defaults, q1 sits in "Default" and weighs 2 right, 0 wrong and 0 unanswered,
        // with lockOnCommit True.
        string activities = ActivitiesXml(new[] { Activity("Default") }, Exercise("q1"));
        StartBook(activities, "q1");
        ExerciseBehaviour exercise = Live("q1");
        List<string> raised = RecordEvents(exercise, "Exercise Confirmed");

        exercise.AnswerRight();
        exercise.Commit();

        Assert.Equal(new[] { "Exercise Confirmed" }, raised);
        XmlDocument saved = new XmlDocument();
        saved.Load(Path.Combine(Persistent, "UserData", "PKG1", "Activities", "Activities.xml"));
        XmlNode activity = saved.SelectSingleNode("/ActivityController/Activities/Activity[activityName='Default']");
        // The score of 2 is q1's right weight, which is the whole right total, so the 0.5 passing
        // fraction is met.
        Assert.Equal("2", activity["Score"].InnerText);
        Assert.Equal("True", activity["Passed"].InnerText);
        Assert.Equal("True", activity["AllExercisesCommitted"].InnerText);
        XmlNode status = saved.SelectSingleNode("/ActivityController/Exercises/Exercise[Attribute/id='q1']/Status");
        Assert.Equal("ANSWEREDRIGHT", status["currentState"].InnerText);
        Assert.Equal("True", status["IsCommitted"].InnerText);
        Assert.Equal("True", status["IsLocked"].InnerText);

        // The next run of the app opens the page again: the exercise comes back committed and locked.
        StartBook(activities, "q1");
        exercise = Live("q1");
        Assert.True(exercise.IsCommitted);
        Assert.True(exercise.IsLocked);
        // Locked, the exercise ignores the new answer: state and score stay as committed.
        exercise.AnswerWrong();
        Assert.Equal(ExerciseBehaviour.ExerciseState.ANSWEREDRIGHT, exercise.currentState);
        Assert.Equal("2", exercise.ActvityScore);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void ScoresAddTheWeightOfEachAnswerAndPassingIsAFractionOfTheRightTotal()
    {
        // Right weighs 2/-1/0.5, wrong 3/-1/0.5 and none 1/0.5/0.5 (right/wrong/unanswered), all
        // in activity "A".
        StartBook(ActivitiesXml(new[] { Activity("A") },
            Exercise("right", "A", 2f, -1f, 0.5f), Exercise("wrong", "A", 3f, -1f, 0.5f), Exercise("none", "A", 1f, 0.5f, 0.5f)),
            "right", "wrong", "none");

        Live("right").AnswerRight();
        Live("wrong").AnswerWrong();
        Live("none").AnswerNone();
        Activity activity = ActivityController.Load(true).FindActivityIn("A");
        // 2 from the right answer, -1 from the wrong one and 0.5 from the unanswered weight give
        // 1.5. The right total is 2 + 3 + 1 = 6, so passing needs 0.5 × 6 = 3, and 1.5 fails.
        Assert.Equal(1.5f, activity.Score);
        Assert.Equal(6f, activity.rightTotalScore);
        Assert.False(activity.Passed);
        Assert.True(activity.AllExercisesAnswered);

        Live("wrong").AnswerRight();
        Live("none").UnAnswer();
        activity = ActivityController.Load(true).FindActivityIn("A");
        // 2 + 3 = 5, with the un-answered exercise adding nothing. That is at least 3, so the
        // activity passes, but below 6, so it is not aced. One exercise is left without an answer.
        Assert.Equal(5f, activity.Score);
        Assert.True(activity.Passed);
        Assert.False(activity.Aced);
        Assert.False(activity.AllExercisesAnswered);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void CommittingTheLastExerciseCompletesAnAutoCompleteActivityAndItsLockRefusesAnswers()
    {
        // The settings are raw XML placed inside the Activity element, after passingScore.
        StartBook(ActivitiesXml(new[] { Activity("Default",
            "<autoComplete>True</autoComplete><lockAfterAllExercisesCommitted>True</lockAfterAllExercisesCommitted>") },
            Exercise("q1"), Exercise("q2")), "q1", "q2");
        ExerciseBehaviour first = Live("q1");
        ExerciseBehaviour second = Live("q2");
        int passed = 0;
        // Counts pass events seen on the second exercise only.
        second.ActivityPassedEvent += (s, e) => passed++;

        first.AnswerRight();
        first.Commit();
        // Committing only the first exercise does not complete the activity, so no pass event yet.
        Assert.Equal(0, passed);
        second.AnswerWrong();
        second.Commit();

        Assert.Equal(1, passed);
        Activity activity = ActivityController.Load(true).FindActivityIn("Default");
        // Right 2 plus wrong 0 gives 2, half of the right total of 4, which meets the 0.5 passing
        // fraction.
        Assert.Equal(2f, activity.Score);
        Assert.True(activity.isCommitted);
        Assert.True(activity.isLocked);
        // The activity's lock holds even after the exercise itself is unlocked: the wrong answer
        // stays.
        second.UnLockExercise();
        second.AnswerRight();
        Assert.Equal(ExerciseBehaviour.ExerciseState.ANSWEREDWRONG, second.currentState);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void ResettingAnActivityResetsItsOwnExercisesOnly()
    {
        // q1 belongs to "Default" and q2 to "Other", so the reset below must stop at the activity
        // boundary.
        StartBook(ActivitiesXml(new[] { Activity("Default"), Activity("Other") }, Exercise("q1"), Exercise("q2", "Other")), "q1", "q2");
        ExerciseBehaviour first = Live("q1");
        ExerciseBehaviour other = Live("q2");
        List<string> reset = RecordEvents(first, "Exercise Reseted");
        // One list gathers reset events from both exercises, so Single proves that only one of
        // them reset.
        RecordEvents(reset, other, "Exercise Reseted");
        first.AnswerRight();
        first.Commit();
        other.AnswerRight();
        other.Commit();

        first.ResetActivity();

        Assert.Equal(ExerciseBehaviour.ExerciseState.UNANSWERED, first.currentState);
        Assert.False(first.IsCommitted);
        Assert.Equal(ExerciseBehaviour.ExerciseState.ANSWEREDRIGHT, other.currentState);
        Assert.True(other.IsCommitted);
        Assert.Single(reset);
        ActivityController saved = ActivityController.Load(true);
        Assert.Equal(ExerciseBehaviour.ExerciseState.ANSWEREDRIGHT, saved.FindExerciseIn("q2").Status.currentState);
        Assert.Equal(2f, saved.FindActivityIn("Other").Score);
        // The reset is saved as well: Default's score is back to 0 while Other keeps 2.
        Assert.Equal(0f, saved.FindActivityIn("Default").Score);
        Assert.Empty(exceptions);
    }

    /// <summary>Starts the sample book on the test's persistent folder with the Resources
    /// Activities.xml and the first page's bundle holding a question for each id, and runs until
    /// the page is open.</summary>
    void StartBook(string activitiesXml, params string[] ids)
    {
        // The book starts on the default content with this test's persistent folder, so saved
        // files outlive a second StartBook within the same test.
        Start.Build(Start.DefaultContentFolder, Persistent);
        Resources.Register("Activities", new TextAsset(activitiesXml));
        // Questions are stacked 150 apart from y = 200, so three ids sit at 200, 50 and -100.
        RegisterFirstPageBundle(page =>
        {
            for (int i = 0; i < ids.Length; i++)
                Question(page.transform, ids[i], new Vector3(0f, 200f - 150f * i, 0f));
        });
        Assert.True(Start.RunUntilOpen(FirstPage, 600));
    }

    /// <summary>The exercise of this id on the open page (the page's clone of the bundle).</summary>
    static ExerciseBehaviour Live(string id)
    {
        // Inactive children are searched too. Single throws unless exactly one exercise has the
        // id, so ids must be unique on a page.
        return AppController.CurrentPage.PageTransform.GetComponentsInChildren<ExerciseBehaviour>(true).Single(e => e.attributes.id == id);
    }

    /// <summary>A button component carrying an exercise, as the editor leaves it on a page: the
    /// component's guid is the exercise id.</summary>
    static void Question(Transform page, string id, Vector3 position)
    {
        GameObject go = Child(page, id);
        go.transform.localPosition = position;
        AddEditorButton(go, id);
        ExerciseBehaviour exercise = go.AddComponent<ExerciseBehaviour>();
        // The id serves as both the exercise's id and its identifier, matching the XML from
        // Exercise.
        exercise.attributes = new ExerciseBehaviour.ExerciseAttributes(id, id);
    }

    /// <summary>
    /// Defaults are 2 right, 0 wrong and 0 unanswered. Every exercise locks on commit, not on
    /// answer, and starts unanswered, unlocked and uncommitted.
    /// </summary>
    static string Exercise(string id, string activity = "Default", float right = 2f, float wrong = 0f, float unanswer = 0f)
    {
        return "<Exercise><Attribute><id>" + id + "</id><identifier>" + id + "</identifier><weightRight>" + right + "</weightRight>" +
            "<weightWrong>" + wrong + "</weightWrong><weightUnanswer>" + unanswer + "</weightUnanswer><lockOnCommit>True</lockOnCommit>" +
            "<lockOnAnswer>False</lockOnAnswer><autoComplete>False</autoComplete><activity>" + activity + "</activity></Attribute>" +
            "<Status><currentState>UNANSWERED</currentState><IsLocked>False</IsLocked><IsCommitted>False</IsCommitted></Status></Exercise>";
    }

    static string Activity(string name, string settings = "")
    {
        // Every activity passes at half its right total; extra settings are appended as given.
        return "<Activity><activityName>" + name + "</activityName><passingScore>0.5</passingScore>" + settings + "</Activity>";
    }

    static string ActivitiesXml(string[] activities, params string[] exercises)
    {
        // This layout matches the XPaths read back from the saved file: Exercises and Activities
        // directly under ActivityController.
        return "<ActivityController><Exercises>" + string.Concat(exercises) + "</Exercises><Activities>" +
            string.Concat(activities) + "</Activities></ActivityController>";
    }
}
