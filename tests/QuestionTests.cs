using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuestionTests : EngineTest
{
    const string QuestionGuid = "written-1";

    public QuestionTests()
    {
        OpenPackageWithQuizGroups(
            "<groups><group id=\"G2\" guid=\"g2\" passScore=\"0.5\"><guid weight=\"1\">" + QuestionGuid + "</guid></group></groups>");
    }

    public override void Dispose()
    {
        ClosePackageAndQuizGroups();
        QuestionnaireComponent.activeQuestionnaire = null;
        base.Dispose();
    }

    [Fact]
    public void WrittenAnswerIsJudgedSavedAndRestoredLockedOnReload()
    {
        GameObject root = new GameObject("MasterRoot(Clone)");
        List<string> raised = new List<string>();
        WrittenQuestionComponent question = OpenWrittenQuestion(root);
        question.eventsList[WrittenQuestionComponent.evAnswerCorrect] += (s, e) => raised.Add("right");
        question.eventsList[WrittenQuestionComponent.evGroupAced] += (s, e) => raised.Add("aced");
        Frames(1);

        question.userInput.text = "AGUA";
        question.userInput.onEndEdit.Invoke(question.userInput.text);

        Assert.Equal(QuizComponent.QuizState.CORRECT, question.state);
        Assert.Contains("right", raised);
        Assert.Contains("aced", raised);
        Assert.False(question.userInput.interactable);
        XmlDocument doc = new XmlDocument();
        doc.Load(Application.persistentDataPath + "/UserData/PKG1/QuizesAndQuestions/answers.xml");
        XmlNode group = doc.SelectSingleNode("/Questions[@pkg='PKG1']/Group[@name='G2']");
        Assert.Equal("True", group.Attributes["locked"].Value);
        XmlNode saved = group.SelectSingleNode("Question[@guid='" + QuestionGuid + "']");
        Assert.Equal("CORRECT", saved.Attributes["state"].Value);
        Assert.Equal("AGUA", saved.SelectSingleNode("Answers").InnerText);
        Assert.Equal("True", saved.SelectSingleNode("Results").InnerText);

        Object.Destroy(question.transform.parent.gameObject);
        Frames(1);
        WrittenQuestionComponent again = OpenWrittenQuestion(root);
        Frames(1);

        Assert.Equal("AGUA", again.userInput.text);
        Assert.False(again.userInput.interactable);
    }

    [Fact]
    public void QuestionnaireTakesTypedAnswerUntilKeyboardCloses()
    {
        GameObject go = new GameObject("Questionnaire");
        QuestionnaireComponent questionnaire = go.AddComponent<QuestionnaireComponent>();
        questionnaire.labelMesh = TextMeshChild(go.transform, "Label");
        questionnaire.answerMesh = TextMeshChild(go.transform, "Answer");
        questionnaire.questionLabel = "Your name?";
        List<int> access = new List<int>();
        questionnaire.onAccessComponentEvent += access.Add;
        Frames(1);

        questionnaire.FireAction("Edit Answer");
        Input.AddInputString("Ana");
        Frames(1);
        Input.AddInputString("\b\u00e1");
        Frames(1);
        Assert.Equal("An\u00e1", questionnaire.answerLabel);
        Assert.Equal("An\u00e1", questionnaire.answerMesh.text);

        Input.SetKey(KeyCode.Escape, true);
        Frames(1);
        Input.SetKey(KeyCode.Escape, false);
        Frames(1);

        Assert.Null(QuestionnaireComponent.activeQuestionnaire);
        Assert.Equal(new[] { 1, 2, 3 }, access);
        Input.AddInputString("zzz");
        Frames(1);
        Assert.Equal("An\u00e1", questionnaire.answerLabel);
    }

    // The page as its bundle holds it: a written question of group G2 (auto-complete on) under the
    // page, instantiated under the master root.
    static WrittenQuestionComponent OpenWrittenQuestion(GameObject root)
    {
        GameObject pagePrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject page = new GameObject("PageV");
            GameObject go = UiChild(page.transform, "WrittenQuestion");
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
            q.AddAnswer(new QuestionAnswer { correctAnswer = "\u00c1gua" });
            q.guid = QuestionGuid;
            q.autoCompleteGroup = true;
            return page;
        });
        return Object.Instantiate(pagePrefab, root.transform).GetComponentInChildren<WrittenQuestionComponent>();
    }
}
