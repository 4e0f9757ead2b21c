using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuizTests : EngineTest
{
    const string QuizGuid = "quiz-1";

    // Header row, then one question whose text holds a quoted separator and doubled qualifiers.
    const string Csv = "tags,level,question,right,a1,a2,a3\n"
        + "geo,1,\"Capital of France, \"\"the city of light\"\"?\",2,Lyon,Paris,Nice\n";

    readonly List<string> raised = new List<string>();

    public QuizTests()
    {
        OpenPackageWithQuizGroups(
            "<groups><group id=\"G1\" guid=\"g1\" passScore=\"0.5\"><guid weight=\"1\">" + QuizGuid + "</guid></group></groups>");
    }

    public override void Dispose()
    {
        ClosePackageAndQuizGroups();
        base.Dispose();
    }

    string AnswersXml
    {
        get { return Application.persistentDataPath + "/UserData/PKG1/QuizesAndQuestions/answers.xml"; }
    }

    [Fact]
    public void CsvQuizAnsweredByTouchIsScoredSavedAndLocked()
    {
        GameObject root = new GameObject("MasterRoot(Clone)");
        QuizComponent quiz = OpenPage(root, autoCompleteGroup: true);
        Assert.Equal("Capital of France, \"the city of light\"?", quiz.QuestionText);
        Assert.Equal(new[] { "Lyon", "Paris", "Nice" }, quiz.AnswerOptions.Select(a => a.answerText));

        Click(quiz.AnswerOptions[1].myToggle);

        Assert.Equal(QuizComponent.QuizState.CORRECT, quiz.state);
        Assert.Contains(QuizComponent.evAnswerCorrect, raised);
        Assert.Contains(QuizComponent.evGroupAced, raised);
        Assert.Equal("1 / 1", quiz.QuizGroupScoreFormatted);
        Assert.All(quiz.AnswerOptions, a => Assert.False(a.myToggle.interactable));

        XmlDocument doc = new XmlDocument();
        doc.Load(AnswersXml);
        XmlNode group = doc.SelectSingleNode("/Questions[@pkg='PKG1']/Group[@name='G1']");
        Assert.Equal("True", group.Attributes["locked"].Value);
        XmlNode saved = group.SelectSingleNode("Quiz[@guid='" + QuizGuid + "']");
        Assert.Equal("CORRECT", saved.Attributes["state"].Value);
        Assert.Equal("010", saved.SelectSingleNode("Answers").InnerText);
        Assert.Equal("111", saved.SelectSingleNode("Results").InnerText);
    }

    [Theory]
    [InlineData(QuizGuid)]
    [InlineData("ungrouped-quiz")]
    public void SavedAnswerIsRestoredAndLockedOnReload(string guid)
    {
        GameObject root = new GameObject("MasterRoot(Clone)");
        QuizComponent first = OpenPage(root, autoCompleteGroup: false, guid: guid);
        Click(first.AnswerOptions[0].myToggle);
        Assert.Equal(QuizComponent.QuizState.INCORRECT, first.state);
        Assert.True(first.AnswerOptions[2].myToggle.interactable);

        Object.Destroy(first.transform.parent.gameObject);
        Frames(1);
        QuizComponent again = OpenPage(root, autoCompleteGroup: false, guid: guid);

        Assert.Equal(QuizComponent.QuizState.INCORRECT, again.state);
        Assert.True(again.AnswerOptions[0].myToggle.isOn);
        Assert.All(again.AnswerOptions, a => Assert.False(a.myToggle.interactable));
    }

    [Fact]
    public void CsvRowsKeepQuotedSeparatorsAndDropHeaderShortAndBlankRows()
    {
        Assert.Equal(',', CsvParser.DetectSeparator("\"a;b;c\",x,y\nq;w;e;r;t"));

        QuizContent line = QuizContent.ParseLine("Math-Easy;2;\"Is 1;2 a pair?\";1;\"Yes, \"\"sure\"\"\";No", ';', '"');
        Assert.Equal(new[] { "math", "easy" }, line.tags);
        Assert.Equal(QuizComponent.DifficultyLevel.MEDIUM, line.difficultyLevel);
        Assert.Equal("Is 1;2 a pair?", line.question);
        Assert.Equal(new[] { 1 }, line.rightAnswerIndices);
        Assert.Equal(new[] { "Yes, \"sure\"", "No" }, line.answers);
        Assert.Null(QuizContent.ParseLine("a;1;q;1", ';', '"'));

        TextAsset csv = new TextAsset("tags;level;question;right;a1\r\n"
            + "t;1;\"Two\r\nlines\";1;x;;y\r\n"
            + "t;1;short;1\r\n"
            + "t;1;  ;1;x\r\n"
            + "u;3;Last;2;a;b\r\n");
        List<QuizContent> rows = QuizContent.ReadQuizesContents(csv, ';', '"', new[] { 0 });
        Assert.Equal(new[] { "Two\r\nlines", "Last" }, rows.Select(r => r.question));
        Assert.Equal(new[] { "x", "y" }, rows[0].answers);
        Assert.Equal(QuizComponent.DifficultyLevel.HARD, rows[1].difficultyLevel);
    }

    // The page as its bundle holds it: a CSV quiz under the page (in group G1 when its guid is listed
    // there, else in none), instantiated under the master root, then started.
    QuizComponent OpenPage(GameObject root, bool autoCompleteGroup, string guid = QuizGuid)
    {
        GameObject toggle = EngineHost.BuildPrefab(BuildAnswerToggle);
        GameObject pagePrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject page = new GameObject("PageV");
            GameObject go = UiChild(page.transform, "Quiz");
            QuizComponent q = go.AddComponent<QuizComponent>();
            q.myCanvas = go.AddComponent<Canvas>();
            q.questionText = UiChild(go.transform, "Question").AddComponent<Text>();
            q.answerPrefab = toggle.GetComponent<Toggle>();
            q.populateType = QuizComponent.QuizPopulateType.CSV;
            SetField(q, "_csvAsset", new TextAsset(Csv));
            q.guid = guid;
            q.groupId = guid == QuizGuid ? "G1" : "None";
            q.autoCompleteGroup = autoCompleteGroup;
            return page;
        });
        GameObject live = Object.Instantiate(pagePrefab, root.transform);
        QuizComponent quiz = live.GetComponentInChildren<QuizComponent>();
        RecordEvents(raised, quiz, QuizComponent.evAnswerCorrect, QuizComponent.evAnswerWrong, QuizComponent.evGroupAced);
        Frames(1);
        return quiz;
    }

    static GameObject BuildAnswerToggle()
    {
        GameObject go = UiChild(null, "Answer");
        UiChild(go.transform, "Label").AddComponent<Text>();
        GameObject background = UiChild(go.transform, "Background");
        background.AddComponent<Image>();
        background.AddComponent<LayoutElement>();
        UiChild(background.transform, "Checkmark").AddComponent<Image>();
        UiChild(background.transform, "FalseCheckmark").AddComponent<Image>();
        go.AddComponent<Toggle>();
        return go;
    }
}
