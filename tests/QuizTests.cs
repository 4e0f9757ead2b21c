using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Quizzes placed in the first page's bundle of the sample book, with their groups in the
/// book's Resources (QuizGroups), answered by clicking their toggles on the page the start opened,
/// and kept in answers.xml across reopening the page and restarting on the same persistent folder.
/// </summary>
public class QuizTests : EngineTest
{
    const string QuizGuid = "quiz-1";

    // Header row, then one question whose text holds a quoted separator and doubled qualifiers.
    const string Csv = "tags,level,question,right,a1,a2,a3\n"
        + "geo,1,\"Capital of France, \"\"the city of light\"\"?\",2,Lyon,Paris,Nice\n";

    const string Groups = "<groups>"
        + "<group id=\"G1\" guid=\"g1\" passScore=\"0.5\"><guid weight=\"1\">" + QuizGuid + "</guid></group>"
        + "<group id=\"G2\" guid=\"g2\" passScore=\"0.5\"><guid weight=\"1\">quiz-a</guid><guid weight=\"1\">quiz-b</guid></group>"
        + "</groups>";

    readonly List<string> raised = new List<string>();
    readonly List<string> exceptions;

    public QuizTests()
    {
        Application.LastOpenedURL.Clear();
        exceptions = RecordLog(LogType.Exception);
    }

    public override void Dispose()
    {
        ClosePackageAndQuizGroups();
        base.Dispose();
    }

    [Fact]
    public void CsvQuizAnsweredByTouchIsScoredSavedAndLocked()
    {
        StartBook(page => CsvQuiz(page.transform, QuizGuid, "G1", Csv, autoCompleteGroup: true));
        QuizComponent quiz = Live(QuizGuid);
        Assert.Equal("Capital of France, \"the city of light\"?", quiz.QuestionText);
        Assert.Equal(new[] { "Lyon", "Paris", "Nice" }, quiz.AnswerOptions.Select(a => a.answerText));

        Click(quiz.AnswerOptions[1].myToggle);

        Assert.Equal(QuizComponent.QuizState.CORRECT, quiz.state);
        Assert.Contains(QuizComponent.evAnswerCorrect, raised);
        Assert.Contains(QuizComponent.evGroupAced, raised);
        Assert.Equal("1 / 1", quiz.QuizGroupScoreFormatted);
        Assert.All(quiz.AnswerOptions, a => Assert.False(a.myToggle.interactable));

        XmlNode group = SavedGroup("G1");
        Assert.Equal("True", group.Attributes["locked"].Value);
        XmlNode saved = group.SelectSingleNode("Quiz[@guid='" + QuizGuid + "']");
        Assert.Equal("CORRECT", saved.Attributes["state"].Value);
        Assert.Equal("010", saved.SelectSingleNode("Answers").InnerText);
        Assert.Equal("111", saved.SelectSingleNode("Results").InnerText);
        Assert.Empty(exceptions);
    }

    [Theory]
    [InlineData(QuizGuid)]
    [InlineData("ungrouped-quiz")]
    public void SavedAnswerIsRestoredAndLockedOnReopenAndRestart(string guid)
    {
        Action<GameObject> fill = page => CsvQuiz(page.transform, guid, guid == QuizGuid ? "G1" : "None", Csv, autoCompleteGroup: false);
        StartBook(fill);
        QuizComponent first = Live(guid);
        Click(first.AnswerOptions[0].myToggle);
        Assert.Equal(QuizComponent.QuizState.INCORRECT, first.state);
        Assert.True(first.AnswerOptions[2].myToggle.interactable);

        Reopen();
        Assert.Equal(QuizComponent.QuizState.INCORRECT, Live(guid).state);
        StartBook(fill);
        AssertRestoredWrong(Live(guid));
        Assert.Empty(exceptions);
    }

    static void AssertRestoredWrong(QuizComponent again)
    {
        Assert.Equal(QuizComponent.QuizState.INCORRECT, again.state);
        Assert.True(again.AnswerOptions[0].myToggle.isOn);
        Assert.All(again.AnswerOptions, a => Assert.False(a.myToggle.interactable));
    }

    [Fact]
    public void APartlyAnsweredGroupIsFinishedAfterReopeningAndRestartingAndThenLocks()
    {
        Action<GameObject> fill = page =>
        {
            OutcomeTriggers(CsvQuiz(page.transform, "quiz-a", "G2", Csv, autoCompleteGroup: true));
            CsvQuiz(page.transform, "quiz-b", "G2", Csv, autoCompleteGroup: true);
        };
        StartBook(fill);
        Click(Live("quiz-b").AnswerOptions[1].myToggle);

        // Reopened and restarted, the answered quiz comes back locked; the group is neither
        // locked nor scored, and its other quiz can still be answered.
        Reopen();
        StartBook(fill);
        Frames(2);
        QuizComponent a = Live("quiz-a"), b = Live("quiz-b");
        Assert.Equal(QuizComponent.QuizState.CORRECT, b.state);
        Assert.True(b.AnswerOptions[1].myToggle.isOn);
        Assert.All(b.AnswerOptions, o => Assert.False(o.myToggle.interactable));
        Assert.Equal(QuizComponent.QuizState.UNANSWERED, a.state);
        Assert.All(a.AnswerOptions, o => Assert.True(o.myToggle.interactable));
        Assert.Empty(Application.LastOpenedURL);
        XmlNode group = SavedGroup("G2");
        Assert.Equal("False", group.Attributes["locked"].Value);
        Assert.Null(group.SelectSingleNode("Quiz[@guid='quiz-a']"));

        RecordEvents(raised, b, QuizComponent.evGroupComplete);
        Click(a.AnswerOptions[1].myToggle);
        Frames(2);

        Assert.Contains(QuizComponent.evGroupComplete, raised);
        Assert.Equal(new[] { "http://example.test/aced" }, Application.LastOpenedURL);
        Assert.All(a.AnswerOptions, o => Assert.False(o.myToggle.interactable));
        group = SavedGroup("G2");
        Assert.Equal("True", group.Attributes["locked"].Value);
        Assert.Equal(new[] { "CORRECT", "CORRECT" }, group.SelectNodes("Quiz").Cast<XmlNode>().Select(q => q.Attributes["state"].Value));
        Assert.Empty(exceptions);
    }

    [Fact]
    public void HalfTheGroupRightPassesItOnADeviceWithACommaDecimalMark()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        try
        {
            StartBook(page =>
            {
                OutcomeTriggers(CsvQuiz(page.transform, "quiz-a", "G2", Csv, autoCompleteGroup: true));
                CsvQuiz(page.transform, "quiz-b", "G2", Csv, autoCompleteGroup: true);
            });
            Click(Live("quiz-a").AnswerOptions[1].myToggle);
            Click(Live("quiz-b").AnswerOptions[0].myToggle);
            Frames(2);

            Assert.Equal(QuizGroup.GroupState.PASSED, Live("quiz-a").myGroup.state);
            Assert.Equal(new[] { "http://example.test/passed" }, Application.LastOpenedURL);
            Assert.Empty(exceptions);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void AQuestionBankBringsBackTheAnsweredRowWithItsAnswer()
    {
        // Three rows that differ in where the right answer is and in their level.
        const string bank = "tags,level,question,right,a1,a2,a3\n"
            + "m,1,How much is 2+2?,1,4,5,6\n"
            + "m,2,How much is 2+3?,2,4,5,6\n"
            + "m,3,How much is 2+4?,3,4,5,6\n";
        Action<GameObject> fill = page => CsvQuiz(page.transform, "bank", "None", bank, autoCompleteGroup: false);
        StartBook(fill);
        QuizComponent quiz = Live("bank");
        string drawn = quiz.QuestionText;
        int right = quiz.AnswerOptions.FindIndex(o => o.isCorrect);
        Click(quiz.AnswerOptions[right].myToggle);
        Assert.Equal(QuizComponent.QuizState.CORRECT, quiz.state);

        // Each run draws a row again; the answered one comes back with its answer.
        for (int i = 0; i < 5; i++)
        {
            StartBook(fill);
            quiz = Live("bank");
            Assert.Equal(drawn, quiz.QuestionText);
            Assert.Equal(QuizComponent.QuizState.CORRECT, quiz.state);
            Assert.True(quiz.AnswerOptions[right].myToggle.isOn);
            Assert.True(quiz.IsAnswerCorrect());
        }
        Assert.Empty(exceptions);
    }

    [Fact]
    public void CsvRowsKeepQuotedSeparatorsAndDropHeaderShortAndBlankRowsAndSpacesAfterCommas()
    {
        // The bank as the editor leaves it, with the separator it detected.
        const string bank = "tags;level;question;right;a1\r\n"
            + "Math-Easy;2;\"Is 1;2 a pair?\";1;\"Yes, \"\"sure\"\"\";No\r\n"
            + "t;1;\"Two\r\nlines\";1;x;;y\r\n"
            + "t;1;short;1\r\n"
            + "t;1;  ;1;x\r\n"
            + "u;3;Last;2;a;b\r\n"
            + "Geo, Hist;1;Cities?;1, 2;Lisboa;Porto;Tejo\r\n";
        StartBook(page => CsvQuiz(page.transform, "csv", "None", bank, autoCompleteGroup: false).separator = ';');
        QuizComponent quiz = Live("csv");

        List<QuizContent> rows = quiz.quizesCsv;
        Assert.Equal(new[] { "Is 1;2 a pair?", "Two\r\nlines", "Last", "Cities?" }, rows.Select(r => r.question));
        Assert.Equal(new[] { "math", "easy" }, rows[0].tags);
        Assert.Equal(QuizComponent.DifficultyLevel.MEDIUM, rows[0].difficultyLevel);
        Assert.Equal(new[] { 1 }, rows[0].rightAnswerIndices);
        Assert.Equal(new[] { "Yes, \"sure\"", "No" }, rows[0].answers);
        Assert.Equal(new[] { "x", "y" }, rows[1].answers);
        Assert.Equal(QuizComponent.DifficultyLevel.HARD, rows[2].difficultyLevel);
        Assert.Equal(new[] { "geo", "hist" }, rows[3].tags);             // a space after the comma is no part of a tag
        Assert.Equal(new[] { 1, 2 }, rows[3].rightAnswerIndices);
        Assert.Contains(quiz.QuestionText, rows.Select(r => r.question));

        // A new CSV given to the quiz has its separator detected from its first line, outside quotes.
        quiz.csvAsset = new TextAsset("\"a;b;c\",x,y\nq;w;e;r;t");
        Assert.Equal(',', quiz.separator);
        Assert.Empty(exceptions);
    }

    /// <summary>Starts the book with the quiz groups and the first page holding what fill places
    /// (StartWithQuizGroups) and records the events of its quizzes.</summary>
    void StartBook(Action<GameObject> fill)
    {
        StartWithQuizGroups(Groups, fill);
        RecordOpenQuizzes();
    }

    /// <summary>Opens the second page and the first again.</summary>
    static void Reopen()
    {
        Assert.True(Start.Open(SecondPage, 300));
        Assert.True(Start.Open(FirstPage, 300));
    }

    void RecordOpenQuizzes()
    {
        foreach (QuizComponent quiz in AppController.CurrentPage.PageTransform.GetComponentsInChildren<QuizComponent>(true))
            RecordEvents(raised, quiz, QuizComponent.evAnswerCorrect, QuizComponent.evAnswerWrong, QuizComponent.evGroupAced);
    }

    /// <summary>The quiz of this guid on the open page (the page's clone of the bundle).</summary>
    static QuizComponent Live(string guid)
    {
        return AppController.CurrentPage.PageTransform.GetComponentsInChildren<QuizComponent>(true).Single(q => q.guid == guid);
    }

    XmlNode SavedGroup(string name)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(AnswersXml);
        return doc.SelectSingleNode("/Questions[@pkg='PKG1']/Group[@name='" + name + "']");
    }

    /// <summary>Triggers on the quiz's group outcome events, each opening a URL that names it, as
    /// a book's triggers would react to them from the moment the page is loaded.</summary>
    static void OutcomeTriggers(QuizComponent quiz)
    {
        string[][] outcomes =
        {
            new[] { QuizComponent.evGroupAced, "aced" },
            new[] { QuizComponent.evGroupPassed, "passed" },
            new[] { QuizComponent.evGroupFailed, "failed" },
        };
        foreach (string[] outcome in outcomes)
        {
            TriggerBehaviour trigger = quiz.gameObject.AddComponent<TriggerBehaviour>();
            trigger.SetURL("http://example.test/" + outcome[1]);
            trigger.eventSource = quiz;
            trigger.eventKey = outcome[0];
        }
    }

    /// <summary>A CSV quiz as the editor leaves it on a page: its canvas, question text and answer
    /// toggle prefab, and the group it was put in ("None" for none; at Start the quiz takes the
    /// group that lists its guid in QuizGroups).</summary>
    internal static QuizComponent CsvQuiz(Transform page, string guid, string groupId, string csv, bool autoCompleteGroup)
    {
        GameObject toggle = EngineHost.BuildPrefab(BuildAnswerToggle);
        GameObject go = UiChild(page, "Quiz " + guid);
        QuizComponent q = go.AddComponent<QuizComponent>();
        q.myCanvas = go.AddComponent<Canvas>();
        q.questionText = UiChild(go.transform, "Question").AddComponent<Text>();
        q.answerPrefab = toggle.GetComponent<Toggle>();
        q.populateType = QuizComponent.QuizPopulateType.CSV;
        SetField(q, "_csvAsset", new TextAsset(csv));
        q.guid = guid;
        q.groupId = groupId;
        q.autoCompleteGroup = autoCompleteGroup;
        return q;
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
