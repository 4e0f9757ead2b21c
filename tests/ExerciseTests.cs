using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;

// J10 exercises and activities: ExerciseBehaviour on page components, scored and kept by
// ActivityController/ActivityXML in <persistentDataPath>/UserData/<prefix>/Activities/Activities.xml,
// seeded from the Resources Activities.xml that the authoring editor writes.
public class ExerciseTests : EngineTest
{
    public ExerciseTests()
    {
        ExerciseBehaviour.initializedFromResourcesFolder = false;
    }

    [Fact]
    public void AnAnsweredAndCommittedExerciseIsScoredSavedToActivitiesXmlAndRestoresLocked()
    {
        string persistent = Path.Combine(folder, "Persistent");
        StartBook(persistent);
        ExerciseBehaviour exercise = UnityEngine.Object.FindObjectOfType<ExerciseBehaviour>();

        exercise.AnswerRight();
        exercise.Commit();

        XmlDocument saved = new XmlDocument();
        saved.Load(Path.Combine(persistent, "UserData", "PKG1", "Activities", "Activities.xml"));
        XmlNode activity = saved.SelectSingleNode("/ActivityController/Activities/Activity[activityName='Default']");
        Assert.Equal("2", activity["Score"].InnerText);
        Assert.Equal("True", activity["Passed"].InnerText);
        Assert.Equal("True", activity["AllExercisesCommitted"].InnerText);
        XmlNode status = saved.SelectSingleNode("/ActivityController/Exercises/Exercise[Attribute/id='q1']/Status");
        Assert.Equal("ANSWEREDRIGHT", status["currentState"].InnerText);
        Assert.Equal("True", status["IsCommitted"].InnerText);
        Assert.Equal("True", status["IsLocked"].InnerText);

        // The next run of the app opens the page again: the exercise comes back committed and locked.
        StartBook(persistent);
        exercise = UnityEngine.Object.FindObjectOfType<ExerciseBehaviour>();
        Assert.True(exercise.IsCommitted);
        Assert.True(exercise.IsLocked);
        exercise.AnswerWrong();
        Assert.Equal(ExerciseBehaviour.ExerciseState.ANSWEREDRIGHT, exercise.currentState);
        Assert.Equal("2", exercise.ActvityScore);
    }

    [Fact]
    public void ScoresAddTheWeightOfEachAnswerAndPassingIsAFractionOfTheRightTotal()
    {
        ActivityController controller = new ActivityController();
        controller.Activities.Add(new Activity { activityName = "A", passingScore = 0.5f });
        AddExercise(controller, "right", 2f, -1f, ExerciseBehaviour.ExerciseState.ANSWEREDRIGHT);
        AddExercise(controller, "wrong", 3f, -1f, ExerciseBehaviour.ExerciseState.ANSWEREDWRONG);
        AddExercise(controller, "none", 1f, 0.5f, ExerciseBehaviour.ExerciseState.ANSWEREDNONE);

        controller.updateActivity("A");
        Activity activity = controller.FindActivityIn("A");
        Assert.Equal(1.5f, activity.Score);
        Assert.Equal(6f, activity.rightTotalScore);
        Assert.False(activity.Passed);
        Assert.True(activity.AllExercisesAnswered);

        controller.FindExerciseIn("wrong").Status.currentState = ExerciseBehaviour.ExerciseState.ANSWEREDRIGHT;
        controller.FindExerciseIn("none").Status.currentState = ExerciseBehaviour.ExerciseState.UNANSWERED;
        controller.updateActivity("A");
        Assert.Equal(5f, activity.Score);
        Assert.True(activity.Passed);
        Assert.False(activity.Aced);
        Assert.False(activity.AllExercisesAnswered);
    }

    [Fact]
    public void CommittingTheLastExerciseCompletesAnAutoCompleteActivityAndItsLockRefusesAnswers()
    {
        Resources.Register("Activities", new TextAsset(ActivitiesXml(
            "<autoComplete>True</autoComplete><lockAfterAllExercisesCommitted>True</lockAfterAllExercisesCommitted>",
            Exercise("q1"), Exercise("q2"))));
        ExerciseBehaviour first = Question("q1").GetComponent<ExerciseBehaviour>();
        ExerciseBehaviour second = Question("q2").GetComponent<ExerciseBehaviour>();
        int passed = 0;
        second.ActivityPassedEvent += (s, e) => passed++;
        Frames(1);

        first.AnswerRight();
        first.Commit();
        Assert.Equal(0, passed);
        second.AnswerWrong();
        second.Commit();

        Assert.Equal(1, passed);
        Activity activity = ActivityController.Load(true).FindActivityIn("Default");
        Assert.Equal(2f, activity.Score);
        Assert.True(activity.isCommitted);
        Assert.True(activity.isLocked);
        second.UnLockExercise();
        second.AnswerRight();
        Assert.Equal(ExerciseBehaviour.ExerciseState.ANSWEREDWRONG, second.currentState);
    }

    /// <summary>Starts the sample book with the exercise page as the first page's bundle and the
    /// Resources Activities.xml, and runs until the page is open.</summary>
    void StartBook(string persistent)
    {
        Start.Build(Start.DefaultContentFolder, persistent);
        Resources.Register("Activities", new TextAsset(ActivitiesXml("", Exercise("q1"))));
        RegisterFirstPageBundle(page => Question("q1").transform.SetParent(page.transform, false));
        Assert.True(Start.RunUntilOpen(FirstPage, 600));
    }

    /// <summary>A button component carrying an exercise, as the editor leaves it: the component's
    /// guid is the exercise id.</summary>
    static GameObject Question(string id)
    {
        GameObject go = Inactive(id);
        AddEditorButton(go, id);
        ExerciseBehaviour exercise = go.AddComponent<ExerciseBehaviour>();
        exercise.attributes = new ExerciseBehaviour.ExerciseAttributes(id, id);
        go.SetActive(true);
        return go;
    }

    static string Exercise(string id)
    {
        return "<Exercise><Attribute><id>" + id + "</id><identifier>" + id + "</identifier><weightRight>2</weightRight>" +
            "<weightWrong>0</weightWrong><weightUnanswer>0</weightUnanswer><lockOnCommit>True</lockOnCommit>" +
            "<lockOnAnswer>False</lockOnAnswer><autoComplete>False</autoComplete><activity>Default</activity></Attribute>" +
            "<Status><currentState>UNANSWERED</currentState><IsLocked>False</IsLocked><IsCommitted>False</IsCommitted></Status></Exercise>";
    }

    static string ActivitiesXml(string activitySettings, params string[] exercises)
    {
        return "<ActivityController><Exercises>" + string.Concat(exercises) + "</Exercises><Activities><Activity>" +
            "<activityName>Default</activityName><passingScore>0.5</passingScore>" + activitySettings +
            "</Activity></Activities></ActivityController>";
    }

    static void AddExercise(ActivityController controller, string id, float right, float wrong, ExerciseBehaviour.ExerciseState state)
    {
        ExerciseBehaviour.ExerciseAttributes attribute = new ExerciseBehaviour.ExerciseAttributes(id, id);
        attribute.activity = "A";
        attribute.weightRight = right;
        attribute.weightWrong = wrong;
        attribute.weightUnanswer = 0.5f;
        ExerciseBehaviour.ExerciseStatus status = new ExerciseBehaviour.ExerciseStatus(null, id);
        status.currentState = state;
        controller.Exercises.Add(new ActivityController.Exercise { Attribute = attribute, Status = status });
    }
}
