using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuestionTests : EngineTest
{
    const string QuestionGuid = "written-1";

    public QuestionTests()
    {
        // The open package names the answers folder (AppController.OpenNotebook sets it).
        typeof(AppController).GetProperty("CurrentPackage").SetValue(null, new HierarchyNode { data = { prefix = "PKG1" } });
        Resources.Register("QuizGroups", new TextAsset(
            "<groups><group id=\"G2\" guid=\"g2\" passScore=\"0.5\"><guid weight=\"1\">" + QuestionGuid + "</guid></group></groups>"));
        new QuizGroupsManager();
    }

    public override void Dispose()
    {
        typeof(AppController).GetProperty("CurrentPackage").SetValue(null, null);
        typeof(QuizGroupsManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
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
        questionnaire.labelMesh = Mesh("Label", go);
        questionnaire.answerMesh = Mesh("Answer", go);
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
            GameObject go = Ui("WrittenQuestion", page);
            WrittenQuestionComponent q = go.AddComponent<WrittenQuestionComponent>();
            q.myCanvas = go.AddComponent<Canvas>();
            q.questionText = Ui("Question", go).AddComponent<Text>();
            GameObject input = Ui("Input", go);
            q.userInput = input.AddComponent<InputField>();
            q.userInput.textComponent = Ui("Text", input).AddComponent<Text>();
            q.userInput.placeholder = Ui("Placeholder", input).AddComponent<Text>();
            GameObject button = Ui("ACButton", go);
            button.AddComponent<Image>();
            q.ACButton = button.AddComponent<Button>();
            Ui("Text", button).AddComponent<Text>();
            q.ACImage = Ui("ACImage", go).AddComponent<Image>();
            q.AddAnswer(new QuestionAnswer { correctAnswer = "\u00c1gua" });
            q.guid = QuestionGuid;
            q.autoCompleteGroup = true;
            return page;
        });
        return Object.Instantiate(pagePrefab, root.transform).GetComponentInChildren<WrittenQuestionComponent>();
    }

    static GameObject Ui(string name, GameObject parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static TextMesh Mesh(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<TextMesh>();
    }
}
