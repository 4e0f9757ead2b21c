/*
 * Tests for written questions and a questionnaire. Each test starts the engine with the Groups XML
 * and a page that fill populates, answers by setting an InputField's text and invoking its
 * onEndEdit, then checks the component's state, the events it raised, whether its field is still
 * interactable, and the Question nodes saved in answers.xml. Live and LiveQuiz find the component
 * with a given guid on the current page. SavedGroup re-reads answers.xml for package PKG1 on every
 * call. Logged exceptions are collected from construction onward, every test asserts none
 * occurred, and Dispose closes the package and quiz groups and clears the static active
 * questionnaire.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Written questions and a questionnaire placed in the first page's bundle of the sample book
/// (written questions in the groups of its Resources QuizGroups, beside quizzes in mixed groups),
/// answered on the page the start opened and kept in answers.xml across reopening the page and
/// restarting on the same persistent folder.
/// </summary>
public class QuestionTests : EngineTest
{
    /// <summary>
    /// This guid is the only member of G2, so answering it alone completes that group.
    /// </summary>
    const string QuestionGuid = "written-1";

    /// <summary>
    /// All groups have equal member weights and a passScore of 0.5, so one right answer out of two
    /// reaches the pass mark. M1 and M2 each pair a CSV quiz with a written question.
    /// </summary>
    const string Groups = "<groups>"
        + "<group id=\"G2\" guid=\"g2\" passScore=\"0.5\"><guid weight=\"1\">" + QuestionGuid + "</guid></group>"
        + "<group id=\"G3\" guid=\"g3\" passScore=\"0.5\"><guid weight=\"1\">written-a</guid><guid weight=\"1\">written-b</guid></group>"
        + "<group id=\"M1\" guid=\"m1\" passScore=\"0.5\"><guid weight=\"1\">quiz-m1</guid><guid weight=\"1\">written-m1</guid></group>"
        + "<group id=\"M2\" guid=\"m2\" passScore=\"0.5\"><guid weight=\"1\">quiz-m2</guid><guid weight=\"1\">written-m2</guid></group>"
        + "</groups>";

    /// <summary>
    /// The right column is 1-based: 2 selects Lisboa, which is AnswerOptions[1], the toggle the
    /// mixed-group test clicks.
    /// </summary>
    const string Csv = "tags,level,question,right,a1,a2\ngeo,1,Capital of Portugal?,2,Porto,Lisboa\n";

    readonly List<string> exceptions;

    public QuestionTests()
    {
        // Recording starts in the constructor, so exceptions thrown while the book starts are
        // caught as well.
        exceptions = RecordLog(LogType.Exception);
    }

    public override void Dispose()
    {
        ClosePackageAndQuizGroups();
        // The field is static and outlives the test instance, so it is reset here.
        QuestionnaireComponent.activeQuestionnaire = null;
        base.Dispose();
    }

    [Fact]
    public void WrittenAnswerIsJudgedSavedAndRestoredLockedOnReopenAndRestart()
    {
        // The same fill is reused on restart, so the restarted page holds the same question to
        // restore into.
        Action<GameObject> fill = page => WrittenQuestion(page.transform, QuestionGuid, autoCompleteGroup: true);
        StartWithQuizGroups(Groups, fill);
        WrittenQuestionComponent question = Live(QuestionGuid);
        List<string> raised = RecordEvents(question, WrittenQuestionComponent.evAnyAnswer, WrittenQuestionComponent.evAnswerCorrect, WrittenQuestionComponent.evGroupAced,
            WrittenQuestionComponent.evGroupPassed, WrittenQuestionComponent.evGroupComplete);
        // The C# event is logged into the same list, so its place among the named events is
        // checked too.
        question.answerCorrectEvent += (s, e) => raised.Add("answerCorrectEvent");

        Answer(question, "AGUA");

        Assert.Equal(QuizComponent.QuizState.CORRECT, question.state);
        // Distinct keeps each event at its first occurrence, so this fixes their order; Passed
        // must not appear at all once the group is aced.
        Assert.Equal(new[] { WrittenQuestionComponent.evAnyAnswer, WrittenQuestionComponent.evAnswerCorrect, "answerCorrectEvent",
            WrittenQuestionComponent.evGroupComplete, WrittenQuestionComponent.evGroupAced }, raised.Distinct());
        Assert.Single(raised, WrittenQuestionComponent.evGroupAced);
        Assert.Single(raised, WrittenQuestionComponent.evGroupComplete);
        Assert.False(question.userInput.interactable);
        // With autoCompleteGroup set, answering G2's single member completes the group and locks
        // it.
        XmlNode group = SavedGroup("G2");
        Assert.Equal("True", group.Attributes["locked"].Value);
        XmlNode saved = group.SelectSingleNode("Question[@guid='" + QuestionGuid + "']");
        Assert.Equal("CORRECT", saved.Attributes["state"].Value);
        Assert.Equal("AGUA", saved.SelectSingleNode("Answers").InnerText);
        Assert.Equal("True", saved.SelectSingleNode("Results").InnerText);

        // The page is reopened and the engine restarted on the same persistent folder; the typed
        // answer must survive both.
        Reopen();
        StartWithQuizGroups(Groups, fill);
        WrittenQuestionComponent again = Live(QuestionGuid);
        Assert.Equal("AGUA", again.userInput.text);
        Assert.Equal(QuizComponent.QuizState.CORRECT, again.state);
        Assert.False(again.userInput.interactable);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void ARestoredAnswerKeepsItsStateThroughALaterGroupLock()
    {
        // autoCompleteGroup is false, so G3 only locks when Lock Group is fired.
        Action<GameObject> fill = page =>
        {
            WrittenQuestion(page.transform, "written-a", autoCompleteGroup: false);
            WrittenQuestion(page.transform, "written-b", autoCompleteGroup: false);
        };
        StartWithQuizGroups(Groups, fill);
        Answer(Live("written-a"), "agua");

        StartWithQuizGroups(Groups, fill);
        WrittenQuestionComponent a = Live("written-a");
        Assert.Equal(QuizComponent.QuizState.CORRECT, a.state);
        Answer(Live("written-b"), "fogo");
        // The lock is fired after a restart, so the restored CORRECT of written-a must be kept,
        // not judged again.
        a.FireAction("Lock Group");

        XmlNode group = SavedGroup("G3");
        Assert.Equal("True", group.Attributes["locked"].Value);
        Assert.Equal("CORRECT", group.SelectSingleNode("Question[@guid='written-a']").Attributes["state"].Value);
        Assert.Equal("INCORRECT", group.SelectSingleNode("Question[@guid='written-b']").Attributes["state"].Value);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void AWrongAnswerLockedWithTheRightOneShownIsScoredAndSavedAsTyped()
    {
        StartWithQuizGroups(Groups, page =>
        {
            foreach (string guid in new[] { "written-a", "written-b" })
            {
                WrittenQuestionComponent q = WrittenQuestion(page.transform, guid, autoCompleteGroup: false);
                // ShowFeedback and ShowCorrect make the lock put the right answer into the field
                // while the typed one is still saved.
                q.ShowFeedback = true;
                q.ShowCorrect = true;
            }
        });
        Answer(Live("written-a"), "agua");
        WrittenQuestionComponent b = Live("written-b");
        Answer(b, "fogo");
        b.FireAction("Lock Group");

        Assert.Equal("\u00c1gua", b.userInput.text);      // the right answer shown in the field
        XmlNode saved = SavedGroup("G3").SelectSingleNode("Question[@guid='written-b']");
        Assert.Equal("fogo", saved.SelectSingleNode("Answers").InnerText);
        Assert.Equal("False", saved.SelectSingleNode("Results").InnerText);
        // One of G3's two equally weighted answers is right, so 1 of 2 gives 0.5. The group is
        // looked up through a member's guid.
        Assert.Equal(0.5f, QuizGroupsManager.instance.GetQuizGroup("written-b").CurrentScore);
        b.ACButton.onClick.AddListener(b.ToggleAutoCorrect);  // the prefab's persistent listener
        b.ACButton.onClick.Invoke();                          // the toggle brings back the typed answer
        Assert.Equal("fogo", b.userInput.text);
        Assert.Empty(exceptions);
    }

    /// <summary>With no current package, as in the editor, the first answer is saved under "Editor".</summary>
    [Fact]
    public void AFirstAnswerWithNoCurrentPackageIsSavedUnderEditor()
    {
        StartWithQuizGroups(Groups, page => WrittenQuestion(page.transform, "written-a", autoCompleteGroup: false));
        // Reflection sets the static CurrentPackage property to null, with a null target because
        // it is static.
        typeof(AppController).GetProperty("CurrentPackage").SetValue(null, null);

        Answer(Live("written-a"), "agua");

        XmlDocument saved = new XmlDocument();
        saved.Load(Persistent + "/UserData/Editor/QuizesAndQuestions/answers.xml");
        Assert.Equal("agua", saved.SelectSingleNode("Questions[@pkg='Editor']/Group[@name='G3']/Question/Answers").InnerText);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void ALockAfterAnswerQuestionLocksOnceAnsweredAndStaysLocked()
    {
        // lockAfterAnswer locks the question on its own answer, even a wrong one, without a group
        // completing.
        Action<GameObject> fill = page => WrittenQuestion(page.transform, "single", autoCompleteGroup: false).lockAfterAnswer = true;
        StartWithQuizGroups(Groups, fill);
        WrittenQuestionComponent question = Live("single");

        Answer(question, "fogo");

        Assert.Equal(QuizComponent.QuizState.INCORRECT, question.state);
        Assert.False(question.userInput.interactable);
        // The page is started again, and the lock must be restored from the saved state.
        StartWithQuizGroups(Groups, fill);
        Assert.False(Live("single").userInput.interactable);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void AGroupOfAQuizAndAWrittenQuestionCompletesAndIsAcedOnBothWhicheverIsAnsweredLast()
    {
        StartWithQuizGroups(Groups, page =>
        {
            // The quiz helper is shared with QuizTests; its group id is passed explicitly, whereas
            // written questions take theirs from QuizGroups.
            QuizTests.CsvQuiz(page.transform, "quiz-m1", "M1", Csv, autoCompleteGroup: true);
            WrittenQuestion(page.transform, "written-m1", autoCompleteGroup: true);
            QuizTests.CsvQuiz(page.transform, "quiz-m2", "M2", Csv, autoCompleteGroup: true);
            WrittenQuestion(page.transform, "written-m2", autoCompleteGroup: true);
        });
        QuizComponent quiz1 = LiveQuiz("quiz-m1"), quiz2 = LiveQuiz("quiz-m2");
        WrittenQuestionComponent written1 = Live("written-m1"), written2 = Live("written-m2");
        // Each member gets its own list, so the check shows that every member heard the group
        // outcome, not just the one answered last.
        List<string>[] raised = new ActionReceiver[] { quiz1, written1, quiz2, written2 }.Select(member => RecordEvents(member,
            QuizComponent.evGroupComplete, QuizComponent.evGroupAced, QuizComponent.evGroupPassed, QuizComponent.evGroupFailed)).ToArray();

        // M1: the written question first, then the quiz; M2 the other way round.
        Answer(written1, "agua");
        // Each group now has one of its two members answered, so no group event may have fired
        // yet.
        Click(quiz2.AnswerOptions[1].myToggle);
        Assert.All(raised, Assert.Empty);
        // These two answers complete M1 and M2 in opposite orders.
        Click(quiz1.AnswerOptions[1].myToggle);
        Answer(written2, "agua");

        // Each member of both groups hears Completed once and Aced, the full score of both kinds.
        Assert.All(raised, events => Assert.Equal(new[] { QuizComponent.evGroupComplete, QuizComponent.evGroupAced }, events));
        Assert.Equal("True", SavedGroup("M1").Attributes["locked"].Value);
        Assert.Equal("True", SavedGroup("M2").Attributes["locked"].Value);
        Assert.All(new[] { written1, written2 }, w => Assert.False(w.userInput.interactable));
        Assert.All(quiz1.AnswerOptions.Concat(quiz2.AnswerOptions), o => Assert.False(o.myToggle.interactable));
        Assert.Empty(exceptions);
    }

    [Fact]
    public void QuestionnaireTakesTypedAnswerUntilKeyboardCloses()
    {
        OpenPage();
        GameObject go = OnPage("Questionnaire");
        QuestionnaireComponent questionnaire = go.AddComponent<QuestionnaireComponent>();
        questionnaire.labelMesh = TextMeshChild(go.transform, "Label");
        questionnaire.answerMesh = TextMeshChild(go.transform, "Answer");
        questionnaire.questionLabel = "Your name?";
        List<int> access = new List<int>();
        questionnaire.onAccessComponentEvent += access.Add;
        go.SetActive(true);
        // The two frames let the questionnaire start up before editing begins.
        Frames(2);

        questionnaire.FireAction("Edit Answer");
        Input.AddInputString("Ana");
        Frames(1);
        // The "\b" deletes the last typed character: "Ana" becomes "An", then "á" makes "Aná".
        Input.AddInputString("\b\u00e1");
        Frames(1);
        Assert.Equal("An\u00e1", questionnaire.answerLabel);
        Assert.Equal("An\u00e1", questionnaire.answerMesh.text);

        // Escape is held for one frame and then released, which closes the keyboard and clears the
        // active questionnaire.
        Input.SetKey(KeyCode.Escape, true);
        Frames(1);
        Input.SetKey(KeyCode.Escape, false);
        Frames(1);

        Assert.Null(QuestionnaireComponent.activeQuestionnaire);
        // The access event values are expected in the order 1, 2, 3 across this sequence.
        Assert.Equal(new[] { 1, 2, 3 }, access);
        // Input typed after the keyboard closed must not reach the answer.
        Input.AddInputString("zzz");
        Frames(1);
        Assert.Equal("An\u00e1", questionnaire.answerLabel);
        Assert.Empty(exceptions);
    }

    /// <summary>Opens the second page and the first again.</summary>
    static void Reopen()
    {
        // Both opens must report success before the test goes on.
        Assert.True(Start.Open(SecondPage, 300));
        Assert.True(Start.Open(FirstPage, 300));
    }

    /// <summary>Types the text into the question's field and ends the edit, as Enter does.</summary>
    static void Answer(WrittenQuestionComponent question, string text)
    {
        question.userInput.text = text;
        // The current field text is passed to onEndEdit, as the field itself does when an edit
        // ends.
        question.userInput.onEndEdit.Invoke(question.userInput.text);
    }

    static WrittenQuestionComponent Live(string guid)
    {
        // Inactive children are searched too. Single throws if no component, or more than one, has
        // this guid.
        return AppController.CurrentPage.PageTransform.GetComponentsInChildren<WrittenQuestionComponent>(true).Single(q => q.guid == guid);
    }

    static QuizComponent LiveQuiz(string guid)
    {
        return AppController.CurrentPage.PageTransform.GetComponentsInChildren<QuizComponent>(true).Single(q => q.guid == guid);
    }

    XmlNode SavedGroup(string name)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(AnswersXml);
        // Returns null if the group has no saved node for package PKG1.
        return doc.SelectSingleNode("/Questions[@pkg='PKG1']/Group[@name='" + name + "']");
    }

    /// <summary>A written question as the editor leaves it on a page, whose answer is "Água": its
    /// canvas, question text, input field, auto-correct button and feedback image; in a group when
    /// its guid is listed in QuizGroups.</summary>
    static WrittenQuestionComponent WrittenQuestion(Transform page, string guid, bool autoCompleteGroup)
    {
        // Every part is added by hand so the component finds the references it uses when it
        // starts.
        GameObject go = UiChild(page, "WrittenQuestion " + guid);
        WrittenQuestionComponent q = go.AddComponent<WrittenQuestionComponent>();
        q.myCanvas = go.AddComponent<Canvas>();
        q.questionText = UiChild(go.transform, "Question").AddComponent<Text>();
        GameObject input = UiChild(go.transform, "Input");
        q.userInput = input.AddComponent<InputField>();
        q.userInput.textComponent = UiChild(input.transform, "Text").AddComponent<Text>();
        q.userInput.placeholder = UiChild(input.transform, "Placeholder").AddComponent<Text>();
        GameObject button = UiChild(go.transform, "ACButton");
        button.AddComponent<Image>();
        q.ACButton = button.AddComponent<Button>();
        UiChild(button.transform, "Text").AddComponent<Text>();
        q.ACImage = UiChild(go.transform, "ACImage").AddComponent<Image>();
        // "Água" is the only accepted answer; the tests type "agua" as right and "fogo" as wrong.
        q.AddAnswer(new QuestionAnswer { correctAnswer = "\u00c1gua" });
        q.guid = guid;
        q.autoCompleteGroup = autoCompleteGroup;
        return q;
    }
}
