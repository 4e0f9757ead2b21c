/*
 * Shows one question as a set of UI toggles, judges the user's selection and stores each answer in
 * a shared answers.xml for the current package. The question's content is either placed on the
 * component or drawn from a CSV asset. In the CSV case, LoadQuizFromCsvFile hands a row to
 * LoadQuiz, which rebuilds the options from a prefab and wires each toggle to SelectAnswer.
 * SelectAnswer updates the selection flags by question type and raises answer events, then runs
 * UpdateQuizData, SaveXML and isGroupComplete in that order. When the quiz belongs to a group, the
 * group's score and outcome are read back from the saved file rather than from the live
 * components. Static helpers send file access to PlayerPrefs on the web player and to IDEFileUtil
 * elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Derives from BaseComponent and overrides its name, action list, event list and layout hooks at
/// the end of the class; the SuperTrigger attributes tie the constant names below to the members
/// they label.
/// </summary>
public class QuizComponent : BaseComponent
{
    /// <summary>
    /// Name and description pairs feed the SuperTrigger attributes; each name is the label under
    /// which the property, action or event is listed.
    /// </summary>
    private const string AnswerOptionsPropertyName   = "AnswerOptions";
    private const string AnswerOptionsPropertyDesc   = "Description for the <b>AnswerOptions</b> property.";

    private const string QuizTypePropertyName        = "QuizType";
    private const string QuizTypePropertyDesc        = "Description for the <b>QuizType</b> property.";

    private const string QuestionTextPropertyName    = "QuestionText";
    private const string QuestionTextPropertyDesc    = "Description for the <b>QuestionText</b> property.";

    private const string QuestionFontSizePropertyName= "FontSize";
    private const string QuestionFontSizePropertyDesc= "Description for the <b>FontSize</b> property.";

    private const string QuestionFontColorPropertyName = "FontColor";
    private const string QuestionFontColorPropertyDesc = "Description for the <b>FontColor</b> property.";

    private const string QuestionTextFontPropertyName= "TextFont";
    private const string QuestionTextFontPropertyDesc= "Description for the <b>TextFont</b> property.";

    private const string AnswersTextPropertyName = "QuestionText";
    private const string AnswersTextPropertyDesc = "Description for the <b>QuestionText</b> property.";

    private const string AnswersFontSizePropertyName = "FontSize";
    private const string AnswersFontSizePropertyDesc = "Description for the <b>FontSize</b> property.";

    private const string AnswersFontColorPropertyName = "FontColor";
    private const string AnswersFontColorPropertyDesc = "Description for the <b>FontColor</b> property.";

    private const string AnswersTextFontPropertyName = "TextFont";
    private const string AnswersTextFontPropertyDesc = "Description for the <b>TextFont</b> property.";

    private const string CanvasSizePropertyName      = "CanvasSize";
    private const string CanvasSizePropertyDesc      = "Description for the <b>CanvasSize</b> property.";

    /// <summary>
    /// These three names contain spaces and label the read-only score properties; their
    /// descriptions give the ranges that QuizGroupScore and QuizGroupScoreNormalized return.
    /// </summary>
    private const string QuizGroupScorePropertyName           = "Quiz Group Score";
    private const string QuizGroupScorePropertyDesc           =
            "The absolute score of the active quiz group (0..N).";
    private const string QuizGroupScoreNormalizedPropertyName = "Quiz Group Score (normalized)";
    private const string QuizGroupScoreNormalizedPropertyDesc =
        "The normalized score of the active quiz group (0..1).";
    private const string QuizGroupScoreFormattedPropertyName = "Quiz Group Score (formatted text)";
    private const string QuizGroupScoreFormattedPropertyDesc =
        "The formatted text representing the active quiz group score (e.g., 1/10).";

    /// <summary>
    /// The Lock Answers name labels LockAnswers through its attribute, while actionsList registers
    /// the same method under the key "Lock Group".
    /// </summary>
    private const string LockAnswersActionName   = "Lock Answers";
    private const string LockAnswersActionDesc   = "Description for the <b>Lock Answers</b> action.";

    private const string ResetQuizActionName     = "Reset Quiz";
    private const string ResetQuizActionDesc     = "Description for the <b>Reset Quiz</b> action.";

    private const string ResetGroupActionName    = "Reset Group";
    private const string ResetGroupActionDesc    = "Description for the <b>Reset Group</b> action.";

    private const string LoadCsvActionName   = "Load Quiz From CSV File";
    private const string LoadCsvActionDesc   = "Description for the <b>Load Quiz From CSV File</b> action.";

    private const string autoCorrectionActionName = "Auto Correct";
    private const string autoCorrectionActionDesc = "Description for the <b>Auto Correct</b> action.";

    /// <summary>
    /// Event names serve as attribute labels, as the strings passed to RaiseEvent and as keys in
    /// eventsList.
    /// </summary>
    private const string answerCorrectEventName  = "Right Answer Selected";
    private const string answerCorrectEventDesc  = "The correct answer for this question has been selected.";

    private const string answerWrongEventName    = "Wrong Answer Selected";
    private const string answerWrongEventDesc    = "One of the wrong answers for this question has been selected.";

    private const string anyAnswerEventName      = "Any Answer Selected";
    private const string anyAnswerEventDesc      = "Any of the answers of this question has been selected.";

    private const string groupAcedEventName      = "Quiz Group: 100% Score";
    private const string groupAcedEventDesc      = "The Group containing this question has been completed and all answers are correc.t";

    private const string groupPassedEventName    = "Quiz Group: Passed";
    private const string groupPassedEventDesc    = "The Group containing this question has been completed and the total score is greater than the passing grade defined for that group.";

    private const string groupFailedEventName    = "Quiz Group: Failed";
    private const string groupFailedEventDesc    = "The Group containing this question has been completed and the total score is lower than the passing grade defined for that group.";

    private const string groupCompletedEventName = "Quiz Group: Completed";
    private const string groupCompletedEventDesc = "The group containing this question has been completed.";

    private const string groupAutoCorrectedEventName    = "Quiz Group: AutoCorrect Done";
    private const string groupAutoCorrectedEventDesc    = "The group containing this question has been autocorrected.";

    /// <summary>
    /// This event has no public ev alias; RaiseQuizGroupAlreadyCompleted raises it under this name
    /// when LoadXML finds the group locked.
    /// </summary>
    private const string quizGroupAlreadyCompletedName  = "Quiz Group: Already Completed";
    private const string quizGroupAlreadyCompletedDesc  = "loaded from xml to confirm quiz group already completed.";


    /// <summary>
    /// Cast to int into QuizData.status, so UNANSWERED, CORRECT and INCORRECT store 0, 1 and 2, and
    /// written by name to the Quiz element's state attribute; reordering the members changes the
    /// stored numbers.
    /// </summary>
    public enum QuizState
    {
        UNANSWERED,
        CORRECT,
        INCORRECT
    }

    /// <summary>
    /// Chooses the selection rules in SelectAnswer, ValidateUserAnswers and IsAnswerCorrect: UNIQUE
    /// keeps one option on, MULTIPLE lets any set be on, and TRUEFALSE treats each option as a
    /// statement marked true (on) or false (off).
    /// </summary>
    public enum AnswerType
    {
        UNIQUE,
        MULTIPLE,
        TRUEFALSE
    }

    /// <summary>
    /// Written by name into each Quiz entry's Difficulty element and matched by name when LoadXML
    /// looks for the saved CSV row; NONE is the default both here and on the import filter.
    /// </summary>
    public enum DifficultyLevel
    {
        NONE,
        EASY,
        MEDIUM,
        HARD
    }

    /// <summary>
    /// With CSV, Start draws the question from csvAsset and LoadXML reloads the saved row; with
    /// INLINE, the options already on the component are used.
    /// </summary>
    public enum QuizPopulateType
    {
        INLINE,
        CSV
    }

    public QuizPopulateType populateType; 
    
    [SerializeField]
    private TextAsset _csvAsset;

    /// <summary>
    /// Assigning a different non-null asset detects its separator and reloads the question at once;
    /// assigning the same asset does nothing, and assigning null only clears the field, leaving the
    /// current options in place.
    /// </summary>
    public TextAsset csvAsset
    {
        get
        {
            return _csvAsset;
        }
        set
        {
            if (value != _csvAsset)
            {
                _csvAsset = value;
                
                if (value != null)
                {
                    // The detected separator overwrites the separator field, so a value set by
                    // hand before the asset is assigned does not survive.
                    var meuSeparador = CsvParser.DetectSeparator(_csvAsset.text);

                    UnifyDebugger.Log(" csv Detector= " + meuSeparador);

                    separator = meuSeparador;


                    LoadQuizFromCsvFile();
                }
            }
        }
    }


    /// <summary>
    /// Public copies of the private event-name constants, so outside code can pass the same strings
    /// that this class raises.
    /// </summary>
    public static readonly string evAnswerCorrect  = answerCorrectEventName;
    public static readonly string evAnswerWrong    = answerWrongEventName;
    public static readonly string evAnyAnswer      = anyAnswerEventName;
    public static readonly string evGroupAced      = groupAcedEventName;
    public static readonly string evGroupPassed    = groupPassedEventName;
    public static readonly string evGroupFailed    = groupFailedEventName;
    public static readonly string evGroupComplete  = groupCompletedEventName;
    public static readonly string evAutoCorrected  = groupAutoCorrectedEventName;



    /// <summary>
    /// LoadQuizFromCsvFile resets this to 0; LoadQuiz(int) takes its own index into quizesCsv and
    /// does not read this field.
    /// </summary>
    public int indexQuizContent = 0;
    /// <summary>
    /// When true, LoadQuizFromCsvFile keeps only rows at dificultyLevelToImport before the tag
    /// filter runs.
    /// </summary>
    public bool filterByDifficultyLevel = false;
    /// <summary>
    /// Holds every row that passed the filters, not only the one shown, so LoadXML can search it
    /// for the row saved earlier.
    /// </summary>
    public List<QuizContent> quizesCsv = new List<QuizContent>();




    [SerializeField]
    private bool _concatenateName;

    /// <summary>
    /// Overwritten with the row's tagsStr whenever LoadQuiz(QuizContent) runs.
    /// </summary>
    public string questionTag = string.Empty;

    public DifficultyLevel dificultyLevelToImport = DifficultyLevel.NONE;

    /// <summary>
    /// Both tag lists are split on ',' and '-' and then trimmed, so "a, b-c" gives a, b and c; an
    /// empty string splits into one empty entry, not an empty list.
    /// </summary>
    public string tagsToImportOR  = string.Empty;
    public string tagsToImportAND = string.Empty;

    /// <summary>
    /// Passed with qualifier to ReadQuizesContents; replaced by the detected value whenever
    /// csvAsset changes.
    /// </summary>
    public char separator = ',';
    public char qualifier = '"';

    /// <summary>
    /// When true, row index 0 is passed to ReadQuizesContents in the list of rows to skip.
    /// </summary>
    public bool ignoreFirstLine = true;


    /// <summary>
    /// Each event stores its handlers in a private delegate field, which the matching Raise method
    /// passes to RaiseEvent together with the event's name.
    /// </summary>
    [SuperTriggerEventAttribute(answerCorrectEventName, answerCorrectEventDesc)]
    public event EventHandler<EventArgs> answerCorrectEvent
    {
        add { answerCorrectInvoker += value; }
        remove { answerCorrectInvoker -= value; }
    }
    [SuperTriggerEventAttribute(answerWrongEventName, answerWrongEventDesc)]
    public event EventHandler<EventArgs> answerWrongEvent
    {
        add { answerWrongInvoker += value; }
        remove { answerWrongInvoker -= value; }
    }
    [SuperTriggerEventAttribute(anyAnswerEventName, anyAnswerEventDesc)]
    public event EventHandler<EventArgs> anyAnswerEvent
    {
        add { anyAnswerInvoker += value; }
        remove { anyAnswerInvoker -= value; }
    }
    [SuperTriggerEventAttribute(groupAcedEventName, groupAcedEventDesc)]
    public event EventHandler<EventArgs> groupAcedEvent
    {
        add { groupAcedInvoker += value; }
        remove { groupAcedInvoker -= value; }
    }
    [SuperTriggerEventAttribute(groupPassedEventName, groupPassedEventDesc)]
    public event EventHandler<EventArgs> groupPassedEvent
    {
        add { groupPassedInvoker += value; }
        remove { groupPassedInvoker -= value; }
    }
    [SuperTriggerEventAttribute(groupFailedEventName, groupFailedEventDesc)]
    public event EventHandler<EventArgs> groupFailedEvent
    {
        add { groupFailedInvoker += value; }
        remove { groupFailedInvoker -= value; }
    }
    [SuperTriggerEventAttribute(groupCompletedEventName, groupCompletedEventDesc)]
    public event EventHandler<EventArgs> groupCompletedEvent
    {
        add { groupCompletedInvoker += value; }
        remove { groupCompletedInvoker -= value; }
    }
    [SuperTriggerEventAttribute(groupAutoCorrectedEventName, groupAutoCorrectedEventDesc)]
    public event EventHandler<EventArgs> groupAutoCorrectedEvent
    {
        add { groupAutoCorrectedInvoker += value; }
        remove { groupAutoCorrectedInvoker -= value; }
    }
    [SuperTriggerEventAttribute(quizGroupAlreadyCompletedName, quizGroupAlreadyCompletedDesc)]
    public event EventHandler<EventArgs> groupAlreadyCompletedEvent
    {
        add { groupAlreadyCompletedInvoker += value; }
        remove { groupAlreadyCompletedInvoker -= value; }
    }





    /// <summary>
    /// Hidden serialized backing list; read it through AnswerOptions, which creates it when null.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private List<QuizAnswer> _answerOptions;

    [SerializeField]
    [HideInInspector]
    private AnswerType _quizType;

    /// <summary>
    /// Set by SelectAnswer from IsAnswerCorrect and by LoadXML from the saved state attribute.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    public QuizState state = QuizState.UNANSWERED;

    /// <summary>
    /// Start overwrites it with the group's id, or with "default" when there is no group; it is the
    /// name attribute that selects this quiz's Group element in answers.xml and the key that
    /// myGroup falls back on.
    /// </summary>
    [SerializeField]
    public string groupId;

    /// <summary>
    /// The prefab's Toggle must have a Label child with a Text, a HorizontalLayoutGroup, and a
    /// Background child holding an Image, a LayoutElement, and Checkmark and FalseCheckmark images,
    /// because code here finds each of them by path.
    /// </summary>
    public Toggle answerPrefab;
    public Canvas myCanvas;
    public Text questionText;

    /// <summary>
    /// Cached group; the myGroup setter fills it, and the getter falls back to a lookup while it is
    /// null.
    /// </summary>
    QuizGroup group;
    ColorBlock myColorBlock;

    // Original answer settings.
    public Font _answerFont;

    public VerticalLayoutGroup QuestionAlignment;
    /// <summary>
    /// Set by SelectAnswer for UNIQUE questions and by ParseAnswerString to the last restored '1';
    /// its id and answerVersion go into QuizData and into the saved Answers attributes.
    /// </summary>
    public QuizAnswer lastAnswerSelected;

    /// <summary>
    /// Not serialized, so the alignment set through AnswerTextAnchor is lost on reload; AddAnswer
    /// does not apply it.
    /// </summary>
    TextAnchor _answerTextAnchor;
    public int _answerFontSize = 14;
    public Color _answerFontColor = Color.white;

    public float _answerSpacing = 5f;
    public float _checkboxSize = 20f;

    /// <summary>
    /// Start replaces it with the group's record for this identifier, or with a fresh one that it
    /// adds to the group; UpdateQuizData refills it before each save.
    /// </summary>
    QuizData myQuizData = new QuizData();
    public Sprite CheckboxBg;
    public Sprite Checkmark;
    public Sprite TrueSign;
    public Sprite FalseSign;
    public Sprite AutoCorrectRightSprite;
    public Sprite AutoCorrectWrongSprite;

    /// <summary>
    /// Score this quiz returns on its own when correct, and the weight ProcessQuizGroups registers
    /// with its group; group totals sum these weights.
    /// </summary>
    public float ScoreWeight = 1f;

    public bool lockAfterSave = false;
    /// <summary>
    /// autoCorrect makes LockQuiz mark options with the auto-correct sprites and keep the normal
    /// colors; autoCompleteGroup makes isGroupComplete score and lock the group once every member
    /// has an entry.
    /// </summary>
    public bool autoCorrect = false;
    public bool autoCompleteGroup = false;
    /// <summary>
    /// randomizeAnswers shuffles sibling order in Start and after each LoadQuiz.
    /// </summary>
    public bool randomizeAnswers = false;
    /// <summary>
    /// Saved as the Quiz element's version attribute and as QuizData.versao_pergunta.
    /// </summary>
    public int questionVersion = 1;
    public DateTime answerTimestamp;
    /// <summary>
    /// Local x position given to every option's FalseCheckmark; AddAnswer sets it from the newest
    /// option's own position.
    /// </summary>
    public float _ACOffset = 0f;

    public DifficultyLevel Difficulty = DifficultyLevel.NONE;

    /// <summary>
    /// Index of the option kept on in a UNIQUE question, or -1 for none; SelectAnswer uses it to
    /// switch the previous option off, and GivenAnswersString also moves it to the last selected
    /// index.
    /// </summary>
    int lastSelected = -1;

    /// <summary>
    /// Backing delegates for the public events; they stay null until a handler is added.
    /// </summary>
    EventHandler<EventArgs> answerCorrectInvoker;
    EventHandler<EventArgs> answerWrongInvoker;
    EventHandler<EventArgs> anyAnswerInvoker;
    EventHandler<EventArgs> groupAcedInvoker;
    EventHandler<EventArgs> groupPassedInvoker;
    EventHandler<EventArgs> groupFailedInvoker;
    EventHandler<EventArgs> groupCompletedInvoker;

    EventHandler<EventArgs> groupAutoCorrectedInvoker;
    EventHandler<EventArgs> groupAlreadyCompletedInvoker;


    /// <summary>
    /// Package prefix that keeps one package's saved answers apart from another's, or "Editor" when
    /// no package is loaded; answersXML is then persistentDataPath +
    /// "/UserData/Editor/QuizesAndQuestions/answers.xml".
    /// </summary>
    static string notebookPrefix
    {
        get { 
            return (AppController.CurrentPackage==null)? "Editor" : AppController.CurrentPackage.data.prefix; }
    }
    static string componentPersistentFolder
    {
        get { return Application.persistentDataPath + "/UserData/" + notebookPrefix + "/QuizesAndQuestions/"; }
    }
    static string answersXML {
        get { return componentPersistentFolder + "answers.xml"; }
    }
    /// <summary>
    /// Static, so every quiz shares them: SaveFile compares each write against the last path and
    /// contents and skips an identical one, and savecount numbers the file writes in the log.
    /// </summary>
    protected static int savecount = 0;
    protected static string lastXmlPath = string.Empty;
    protected static string lastXmlContents = string.Empty;


    /// <summary>
    /// False until the end of Start; SaveXML returns early before then, so toggles restored during
    /// Start are not written back.
    /// </summary>
    bool startFinished = false;


    /// <summary>
    /// The setter ignores null, so a cached group is never cleared; while none is cached, each read
    /// asks QuizGroupsManager by groupId, which after Start is "default" for a quiz without a
    /// group.
    /// </summary>
    public QuizGroup myGroup
    {
        get {
            if ( group == null ) 
            {
                return QuizGroupsManager.instance.GetGroup(groupId);
            } 
            else 
            {
                return group;
            }
        }
        set {
            if ( value != null ) group = value;
        }
    }

    /// <summary>
    /// The answer options.
    /// </summary>
    [SuperTriggerPropertyAttribute(AnswerOptionsPropertyName, AnswerOptionsPropertyDesc)]
    public List<QuizAnswer> AnswerOptions
    {
        get { if ( _answerOptions == null ) _answerOptions = new List<QuizAnswer>(); return _answerOptions; }
    }

    /// <summary>
    /// The answers alignment.
    /// </summary>
    public TextAnchor AnswerTextAnchor
    {
        get { return _answerTextAnchor; }
        // Writes the anchor to every option present now; options added later keep whatever
        // alignment their Label already had.
        set
        {
            _answerTextAnchor = value;
            foreach (QuizAnswer answer in AnswerOptions) 
            {
                answer.myText.alignment = _answerTextAnchor;
            }
        }
    }

    /// <summary>
    /// The type of this question: Unique, Multiple or True/False.
    /// </summary>
    [SuperTriggerPropertyAttribute(QuizTypePropertyName, QuizTypePropertyDesc)]
    public AnswerType QuizType
    {
        get { return _quizType; }
        set {

            // The stored type only swaps sprites when options exist: TRUEFALSE gives each option
            // the true and false signs, and other types get the checkmark while FalseCheckmark
            // keeps its sprite. With no options yet, AddAnswer later picks sprites from the stored
            // type.
            _quizType = value;

            if (AnswerOptions.Count > 0)
            {
                if (value == AnswerType.TRUEFALSE)
                {
                    foreach (QuizAnswer answer in AnswerOptions)
                    {
                        answer.myToggle.transform.Find("Background/Checkmark").GetComponent<Image>().sprite = TrueSign;
                        answer.myToggle.transform.Find("Background/FalseCheckmark").GetComponent<Image>().sprite = FalseSign;
                    }
                }
                else
                {
                    foreach (QuizAnswer answer in AnswerOptions)
                    {
                        answer.myToggle.transform.Find("Background/Checkmark").GetComponent<Image>().sprite = Checkmark;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The question properties read and write questionText directly, so questionText must be
    /// assigned before any of them is used.
    /// </summary>
    [SuperTriggerPropertyAttribute(QuestionTextPropertyName, QuestionTextPropertyDesc)]
    public string QuestionText
    {
        get { return questionText.text; }
        set { questionText.text = value; }
    }

    [SuperTriggerPropertyAttribute(QuestionFontSizePropertyName, QuestionFontSizePropertyDesc)]
    public int QuestionFontSize
    {
        get { return questionText.fontSize; }
        set { questionText.fontSize = value; }
    }

    [SuperTriggerPropertyAttribute(QuestionFontColorPropertyName, QuestionFontColorPropertyDesc)]
    public Color QuestionFontColor
    {
        get { return questionText.color; }
        set { questionText.color = value; }
    }

    [SuperTriggerPropertyAttribute(QuestionTextFontPropertyName, QuestionTextFontPropertyDesc)]
    public Font QuestionFont
    {
        get { return questionText.font; }
        set { questionText.font = value; }
    }

    /// <summary>
    /// Each answer-style setter stores the value and pushes it to the current options; AddAnswer
    /// applies the stored font, size and color to new ones.
    /// </summary>
    [SuperTriggerPropertyAttribute(AnswersFontSizePropertyName, AnswersFontSizePropertyDesc)]
    public int AnswerFontSize
    {
        get { return _answerFontSize; }
        set { _answerFontSize = value;
            foreach (QuizAnswer answer in AnswerOptions) answer.myText.fontSize = _answerFontSize;
        }
    }

    [SuperTriggerPropertyAttribute(AnswersFontColorPropertyName, AnswersFontColorPropertyDesc)]
    public Color AnswerFontColor
    {
        get { return _answerFontColor; }
        set { 
            _answerFontColor = value;
            foreach (QuizAnswer answer in AnswerOptions)
            {
                answer.myText.color = _answerFontColor;
            }
        }
    }

    [SuperTriggerPropertyAttribute(AnswersTextFontPropertyName, AnswersTextFontPropertyDesc)]
    public Font AnswerFont
    {
        get { return _answerFont; }
        // Also reapplies the stored color and size, so all three stay in step when the font
        // changes.
        set { 
            _answerFont = value;
            foreach (QuizAnswer answer in AnswerOptions)
            {
                answer.myText.font = _answerFont;
                answer.myText.color = _answerFontColor;
                answer.myText.fontSize = _answerFontSize;
            }
        }
    }

    /// <summary>
    /// Applied to the HorizontalLayoutGroup on each current option; AddAnswer does not apply it to
    /// new ones.
    /// </summary>
    public float AnswerSpacing
    {
        get { return _answerSpacing; }
        set { 
            _answerSpacing = value;
            foreach (QuizAnswer answer in AnswerOptions)
            {
                answer.myToggle.GetComponent<HorizontalLayoutGroup>().spacing = value;
            }
        }
    }

    /// <summary>
    /// The four sizes share one value, giving a square box: 20 makes the Background 20 by 20 for
    /// both min and preferred size.
    /// </summary>
    public float CheckboxSize
    {
        get { return _checkboxSize; }
        set
        {
            _checkboxSize = value;
            foreach (QuizAnswer answer in AnswerOptions)
            {
                LayoutElement myLayout = answer.myToggle.transform.Find("Background").GetComponent<LayoutElement>();
                myLayout.preferredWidth = myLayout.minHeight = myLayout.minWidth = myLayout.preferredHeight = value;
            }
        }
    }

    /// <summary>
    /// Resizes the canvas on both axes, then sets each option's width to the question text's
    /// current width.
    /// </summary>
    [SuperTriggerPropertyAttribute(CanvasSizePropertyName, CanvasSizePropertyDesc)]
    public Vector2 CanvasSize
    {
        get { return myCanvas.GetComponent<RectTransform>().rect.size; }
        set
        {
            myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value.x);
            myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value.y);
            foreach (QuizAnswer answer in AnswerOptions)
            {
                RectTransform cRect = answer.myToggle.GetComponent<RectTransform>();
                cRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, questionText.rectTransform.rect.width);
            }        
        }
    }

    /// <summary>
    /// Same as QuizGroupScoreNormalized: reading it runs CalculateGroupScore, which also sets the
    /// group's state and score and raises the Aced, Passed or Failed events.
    /// </summary>
    public float GetGroupScore
    {
        get { return CalculateGroupScore(); }
    }

    
    /// <summary>
    /// Writes only the x of each FalseCheckmark's local position; y and z stay as they are.
    /// </summary>
    public float ACOffset
    {
        get { return _ACOffset; }
        set
        {
            _ACOffset = value;
            foreach (QuizAnswer answer in AnswerOptions)
            {
                Transform FalseCheckmark = answer.myToggle.transform.Find("Background/FalseCheckmark");
                Vector3 FalseCheckmarkPos = FalseCheckmark.localPosition;
                FalseCheckmarkPos.x = value;
                FalseCheckmark.localPosition = FalseCheckmarkPos;
            }
        }
    }

    /// <summary>
    /// Sum of the weights of right entries in the file: weights 1, 1 and 2 with the first and third
    /// right give 3. Without a group it is 0. Unlike the normalized score, it raises no events.
    /// </summary>
    [SuperTriggerPropertyAttribute(QuizGroupScorePropertyName, QuizGroupScorePropertyDesc)]
    public float QuizGroupScore
    {
        get
        {
            float absoluteScore = (myGroup != null) ? (GetGroupCurrentPoints()) : (0f);

            return absoluteScore;
        }
    }
    [SuperTriggerPropertyAttribute(QuizGroupScoreNormalizedPropertyName, QuizGroupScoreNormalizedPropertyDesc)]
    public float QuizGroupScoreNormalized
    {
        get
        {
            return CalculateGroupScore();
        }
    }
    /// <summary>
    /// With weights totalling 4 and 3 points earned it reads "3 / 4"; "G" drops trailing zeros, and
    /// without a group the result is empty.
    /// </summary>
    [SuperTriggerPropertyAttribute(QuizGroupScoreFormattedPropertyName, QuizGroupScoreFormattedPropertyDesc)]
    public string QuizGroupScoreFormatted
    {
        get
        {
            string absoluteFormattedScore = string.Empty;
            if (myGroup != null)
            {
                float absoluteScore = (GetGroupCurrentPoints()); 
                absoluteFormattedScore = absoluteScore.ToString("G") + " / " + (GetGroupTotalPoints()).ToString("G");
            }

            return absoluteFormattedScore;
        }
    }

    /// <summary>
    /// Skips the lock check the other Raise methods make, since LoadXML calls it exactly when the
    /// group is locked.
    /// </summary>
    public void RaiseQuizGroupAlreadyCompleted()
    {
        RaiseEvent(quizGroupAlreadyCompletedName);
        RaiseEvent(groupAlreadyCompletedInvoker);
    }



    /// <summary>
    /// Completed is raised before the group is locked because RaiseGroupEventCompleted does nothing
    /// once myGroup.locked is true; without a group, only this quiz is locked and scored.
    /// </summary>
    [SuperTriggerActionAttribute(LockAnswersActionName, LockAnswersActionDesc)]
    public void LockAnswers()
    {
        if ( myGroup != null ) 
        {
            myGroup.groupTimestamp = DateTime.Now;
            RaiseGroupEventCompleted(); 
            myGroup.LockQuizes();
        } 
        else 
        {
            LockQuiz();
        }
    }


    /// <summary>
    /// Switching a toggle off runs SelectAnswer, which marks the option answered and saves. For
    /// that reason the flags are cleared after the toggle, and EraseQuizAnswers runs last to drop
    /// what was saved.
    /// </summary>
    [SuperTriggerActionAttribute(ResetQuizActionName, ResetQuizActionDesc)]
    public void ResetQuiz()
    {
        ResetSprites();
        UndoAutoCorrect();
        UnlockQuiz();
        foreach (QuizAnswer answer in AnswerOptions)
        {
            answer.myToggle.isOn = false;
            answer.isSelected = false;
            answer.isAnswered = false;
        }

        lastSelected = -1;
        EraseQuizAnswers();
    }

    /// <summary>
    /// Removes the whole Group element first, then resets each active quiz of the group; the
    /// group's written questions are not reset here.
    /// </summary>
    [SuperTriggerActionAttribute(ResetGroupActionName, ResetGroupActionDesc)]
    public void ResetGroup()
    {
        if (myGroup == null)
        {
            ResetQuiz();

            return;
        }

        EraseAllGroupAnswers();
        
        foreach (QuizComponent quiz in myGroup.GetGroupActiveQuizes())
            quiz.ResetQuiz();
    }


    /// <summary>
    /// Parses the asset, filters by difficulty when asked and then by the tag lists, keeps the
    /// result in quizesCsv and shows one row chosen by SelectRandom; LoadQuiz logs and returns if
    /// that choice is null.
    /// </summary>
    [SuperTriggerActionAttribute(LoadCsvActionName, LoadCsvActionDesc)]
    public void LoadQuizFromCsvFile()
    {
        List<int> firstLine = new List<int>();

        if (ignoreFirstLine)
            firstLine.Add(0);

        List<QuizContent> quizesCsvParsed = QuizContent.ReadQuizesContents(csvAsset, separator, qualifier, firstLine.ToArray());

        if (filterByDifficultyLevel)
            quizesCsvParsed = QuizContent.Filter(quizesCsvParsed, dificultyLevelToImport);

        List<string> tagOR     = tagsToImportOR.Split(new char[] { ',', '-' }).ToList();
        List<string> tagAND    = tagsToImportAND.Split(new char[] { ',', '-' }).ToList();

        for (int i = 0; i < tagOR.Count; i++)
            tagOR[i] = tagOR[i].Trim();

        for (int i = 0; i < tagAND.Count; i++)
            tagAND[i] = tagAND[i].Trim();

        quizesCsvParsed = QuizContent.Filter(quizesCsvParsed, tagOR, tagAND);

        quizesCsv = quizesCsvParsed;

        indexQuizContent = 0;

        QuizContent quizContent = QuizContent.SelectRandom(quizesCsvParsed);

        LoadQuiz(quizContent);
    }

    /// <summary>
    /// Works only for UNIQUE questions. The correct option always gets the right sign, a selected
    /// wrong option gets the wrong sign, and other options keep their sign as it was. The event is
    /// skipped when the group reports previousLocked, and MULTIPLE and TRUEFALSE questions do
    /// nothing here.
    /// </summary>
    [SuperTriggerActionAttribute(autoCorrectionActionName, autoCorrectionActionDesc)]
    public void DoAutoCorrect()
    {
        UnifyDebugger.Log("___________DoAutoCorrect");
        if (QuizType == AnswerType.UNIQUE)
        {
            foreach (QuizAnswer answer in AnswerOptions)
            {
                Image sign = answer.myToggle.transform.Find("Background/FalseCheckmark").GetComponent<Image>();
                if (answer.isCorrect)
                {
                    sign.gameObject.SetActive(true);
                    sign.sprite = AutoCorrectRightSprite;
                }
                else if (answer.isSelected)
                {
                    sign.gameObject.SetActive(true);
                    sign.sprite = AutoCorrectWrongSprite;
                }
            }
            
            if ( myGroup == null || (!myGroup.previousLocked) )
            {
                UnifyDebugger.Log("_____RAISED EVENT AUTOCORRECTED" );
                RaiseEvent(evAutoCorrected);
                RaiseEvent(groupAutoCorrectedInvoker);
            }
            else 
            {
                UnifyDebugger.Log("locked didnt raise event auto corrected");

            }
        }
    }

    /// <summary>
    /// Without a group, or with no Group element in the file, returns ScoreWeight or 0 from the
    /// live selection and raises nothing. Otherwise it sums the weights of right entries, divides
    /// by the group's total weight, stores the result as CurrentScore, then sets the group's state
    /// and raises its outcome event. Example: weights 1, 1 and 2 with the first two right give 2 /
    /// 4 = 0.5, which fails against a passing score of 0.7.
    /// </summary>
    public float CalculateGroupScore()
    {
        if (myGroup == null)
        {
            if (IsAnswerCorrect())
                return ScoreWeight;
            else
                return 0f;
        }

        // Empty stored contents give an empty document, where the lookup below finds no group and
        // the live-selection fallback applies.
        XmlDocument xmlDoc = ReadFile(answersXML);
        float score = 0;
        // The path matches the group by name under any Questions root, without the pkg filter that
        // SaveXML uses outside the editor.
        XmlNode groupNode = xmlDoc.SelectSingleNode("/Questions/Group[@name=\"" + groupId + "\"]");

        if (groupNode == null)
        {
            if (IsAnswerCorrect())
                return ScoreWeight;
            else
                return 0f;
        }

        XmlNodeList questions = groupNode.SelectNodes("./Quiz | ./Question");
        foreach (XmlNode question in questions)
        {
            string guid = question.Attributes.GetNamedItem("guid").Value;
            // A quiz earns its weight only when its Results string has no "0", meaning every
            // option's selection matched its correctness flag, a written question when its Results
            // are "True", and only when the group still lists its guid; stale entries in the file
            // add nothing.
            if (IsEntryRight(question) && myGroup.QuizesInfo.ContainsKey(guid))
            {
                score += myGroup.QuizesInfo[guid];
            }
        }
        // A total weight of 0 with nothing earned gives 0 / 0 = NaN rather than an exception; NaN
        // fails both tests below, so the group is marked FAILED.
        float groupScore = score / myGroup.GetTotalWeight();

        if (myGroup != null)
        {
            myGroup.CurrentScore = groupScore;
        }

        // Approximately lets a ratio such as 0.9999999 from summed float weights count as full
        // marks.
        if (Mathf.Approximately(groupScore, 1))
        {
            // Every active quiz and written question in the group raises the outcome event, not
            // just this one, so listeners on any question of the group see the result; as for the
            // quizzes, no written question raises it once the group is locked.
            myGroup.state = QuizGroup.GroupState.ACED;
            foreach (QuizComponent myQuiz in myGroup.GetGroupActiveQuizes())
                myQuiz.RaiseGroupEventAced();
            foreach (WrittenQuestionComponent question in myGroup.GetGroupActiveQuestions())
                if (!myGroup.locked) question.RaiseGroupEventAced();
        }
        else if (groupScore >= myGroup.PassingScore)
        {
            // The passing test is inclusive: a score equal to PassingScore passes.
            myGroup.state = QuizGroup.GroupState.PASSED;
            foreach (QuizComponent myQuiz in myGroup.GetGroupActiveQuizes())
                myQuiz.RaiseGroupEventPassed();
            foreach (WrittenQuestionComponent question in myGroup.GetGroupActiveQuestions())
                if (!myGroup.locked) question.RaiseGroupEventPassed();
        }
        else
        {
            myGroup.state = QuizGroup.GroupState.FAILED;
            foreach (QuizComponent myQuiz in myGroup.GetGroupActiveQuizes())
                myQuiz.RaiseGroupEventFailed();
            foreach (WrittenQuestionComponent question in myGroup.GetGroupActiveQuestions())
                if (!myGroup.locked) question.RaiseGroupEventFailed();
        }

        return groupScore;
    }

    /// <summary>
    /// Walks the file the same way as CalculateGroupScore but returns the raw sum, leaving the
    /// group's state, score and events untouched.
    /// </summary>
    public float GetGroupCurrentPoints()
    {
        if (myGroup == null)
        {
            if (IsAnswerCorrect())
                return ScoreWeight;
            else
                return 0f;
        }

        XmlDocument xmlDoc = ReadFile(answersXML);
        float score = 0;
        XmlNode groupNode = xmlDoc.SelectSingleNode("/Questions/Group[@name=\"" + groupId + "\"]");

        if (groupNode == null)
        {
            if (IsAnswerCorrect())
                return ScoreWeight;
            else
                return 0f;
        }

        XmlNodeList questions = groupNode.SelectNodes("./Quiz | ./Question");
        foreach (XmlNode question in questions)
        {
            string guid = question.Attributes.GetNamedItem("guid").Value;
            if (IsEntryRight(question) && myGroup.QuizesInfo.ContainsKey(guid))
            {
                score += myGroup.QuizesInfo[guid];
            }
        }

        return score;
    }
    /// <summary>
    /// A saved Quiz entry is right when its Results hold no "0", a Question entry when its Results
    /// are "True", as each kind writes them.
    /// </summary>
    public static bool IsEntryRight(XmlNode entry)
    {
        string results = entry.SelectSingleNode("./Results").InnerText;
        // A Quiz entry with Results "1101" is wrong and one with "1111" is right; a Question entry
        // is right only for the exact text "True".
        return entry.Name == "Quiz" ? !results.Contains("0") : string.Equals(results, true.ToString());
    }

    /// <summary>
    /// Requires a group; QuizGroupScoreFormatted checks myGroup before calling it.
    /// </summary>
    public float GetGroupTotalPoints()
    {
        return myGroup.GetTotalWeight();
    }

    /// <summary>
    /// Allow quiz to know if already accomplished
    /// </summary>
    public bool isGroupComplete()
    {
        // Without a group, it only reports whether ValidateUserAnswers accepts the current
        // selection. With a group, it returns false when answers.xml does not exist, and otherwise
        // compares the saved entries with the group's member count, raising Completed on the
        // group's active quizzes and questions when they match.
        UnifyDebugger.Log("_____________IsGroupComplete");
        if (myGroup == null)
        {
            UnifyDebugger.LogWarning("Quiz has no group");
            return ValidateUserAnswers();
        }

        if (CheckFileExists(answersXML))
        {
            XmlDocument xmlDoc = ReadFile(answersXML);

            // Counts every element child of the Group, so Quiz and Question entries both count
            // toward completion.
            XmlNodeList cc = xmlDoc.SelectNodes("/Questions/Group[@name=\"" + groupId + "\"]/*");
            if (cc == null)
            {
                return false;
            }
            UnifyDebugger.Log(cc.Count + " - " + myGroup.GetQuizCount());
            // The group counts as complete once the file holds a Quiz or Question entry for as many
            // members as the group has; entries are created on first save, so answering each once
            // is enough.
            if (cc.Count == myGroup.GetQuizCount())
            {
                myGroup.groupTimestamp = DateTime.Now;
                foreach (QuizComponent myQuiz in myGroup.GetGroupActiveQuizes())
                {
                    myQuiz.RaiseGroupEventCompleted();
                }
                foreach (WrittenQuestionComponent question in myGroup.GetGroupActiveQuestions())
                {
                    question.RaiseGroupEventCompleted();
                }

                // With auto-complete, completing the group scores it and then locks it in one
                // step, without raising Completed again.
                if (autoCompleteGroup)
                {
                    UnifyDebugger.Log("________AutoComplete is ON!");
                    CalculateGroupScore();
                    myGroup.LockQuizes();
                }
                
                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// The four group Raise methods raise the named event and the delegate, and do nothing once the
    /// group is locked, so no outcome event fires from a locked group.
    /// </summary>
    public void RaiseGroupEventAced()
    {
        if(myGroup!=null && myGroup.locked)
        {
            UnifyDebugger.Log("group is locked not raising RaiseGroupEventAced");
            return;
        }
        RaiseEvent(evGroupAced);
        RaiseEvent(groupAcedInvoker);
    }

    public void RaiseGroupEventPassed()
    {
        if (myGroup != null && myGroup.locked)
        {
            UnifyDebugger.Log("group is locked not raising RaiseGroupEventPassed");
            return;
        }
        RaiseEvent(evGroupPassed);
        RaiseEvent(groupPassedInvoker);
    }

    public void RaiseGroupEventFailed()
    {
        if (myGroup != null && myGroup.locked)
        {
            UnifyDebugger.Log("group is locked not raising RaiseGroupEventFailed");
            return;
        }
        RaiseEvent(evGroupFailed);
        RaiseEvent(groupFailedInvoker);
    }

    public void RaiseGroupEventCompleted()
    {
        if (myGroup != null && myGroup.locked)
        {
            UnifyDebugger.Log("group is locked not raising RaiseGroupEventCompleted");
            return;
        }
        RaiseEvent(evGroupComplete);
        RaiseEvent(groupCompletedInvoker);
    }





    /// <summary>
    /// Order matters here: options must exist and carry listeners before LoadXML restores saved
    /// selections, because restoring switches toggles on and runs SelectAnswer; startFinished is
    /// set last so that those runs do not save.
    /// </summary>
    public void Start()
    {
        // A CSV question is built first so the loops below see its options.
        if (populateType == QuizPopulateType.CSV)
        {
            LoadQuizFromCsvFile();
        }
        
        // Without an EventSystem in the scene the toggles would receive no pointer or touch input,
        // so one is created with both input modules.
        if (FindObjectOfType<EventSystem>() == null)
        {
            var es = new GameObject("EventSystem", new[] { typeof(EventSystem) });
            es.AddComponent<StandaloneInputModule>();
            es.AddComponent<TouchInputModule>();
        }

        // Hides every FalseCheckmark; for TRUEFALSE questions SelectAnswer shows it again on each
        // option switched off.
        HideACImage();
        answerTimestamp = DateTime.Now;

        // The disabled color equals the normal one, so an option made non-interactable by
        // SelectAnswer still looks normal; LockQuiz swaps in the default block to grey options out
        // unless autoCorrect is on.
        myColorBlock = ColorBlock.defaultColorBlock;
        myColorBlock.disabledColor = myColorBlock.normalColor;

        for (int i = 0; i < AnswerOptions.Count; i++)
        {
            // A per-iteration copy of i, so each listener keeps its own index instead of sharing
            // the loop variable, which would hold Count after the loop.
            int pos = Int32.Parse(i.ToString());
            // RemoveAllListeners clears runtime listeners added earlier, such as those from
            // LoadQuiz, so each change calls SelectAnswer once.
            AnswerOptions[i].myToggle.onValueChanged.RemoveAllListeners();
            AnswerOptions[i].myToggle.onValueChanged.AddListener(delegate(bool value) { SelectAnswer(value, pos); });
            AnswerOptions[i].myToggle.colors = myColorBlock;
        }

        // A quiz found in no group keeps myGroup uncached, because the setter ignores null, and
        // saves under the group name "default".
        myGroup = QuizGroupsManager.instance.GetQuizGroup(guid);
        UnifyDebugger.Log("QuizComponent.Start(): (myGroup == null) ? " + (myGroup == null));
        groupId = (myGroup == null) ? "default" : myGroup.id;
        // LoadXML can set myGroup.locked from the file, so the lock check below runs after it.
        LoadXML();

        if (myGroup != null)
        {
            if ( myGroup.locked ) 
            {
                // With the group already locked, LockAnswers raises no Completed event and goes
                // straight to locking the members.
                LockAnswers();                
            }

            myGroup.GetGroupInfoFromXML();
        }

        if ( randomizeAnswers )
        {
            foreach (Toggle tic in transform.GetComponentsInChildren<Toggle>())
            {
                // Range(int, int) excludes its upper end, so with 5 children each toggle moves to
                // an index from 1 to 4 and never to the first slot; each move can shift the
                // toggles moved before it.
                int rand = UnityEngine.Random.Range(1, transform.childCount);
                tic.transform.SetSiblingIndex(rand);
            }
        }
        
        // An existing record for this identifier in the group is reused; otherwise a fresh one is
        // filled from the current state and added to the group.
        if ( myGroup != null ) myQuizData = myGroup.GetQuizData(identifier);
        if ( myQuizData == null )
        {
            myQuizData = new QuizData();
            UpdateQuizData();
            AddQuizDataToGroup();
        }
        // Runs once more at the end, so a group whose members all have entries already raises
        // Completed, and auto-completes, as soon as the page starts.
        isGroupComplete();
        startFinished = true;
    }

    /// <summary>
    /// Disables the options, scores the group (which raises its outcome events), refreshes
    /// QuizData, auto-corrects when enabled and saves; SaveXML writes the group's current locked
    /// flag into the file.
    /// </summary>
    public void LockQuiz()
    {
        UnifyDebugger.Log("_________Locking Quiz");
        foreach (QuizAnswer answer in AnswerOptions)
        {
            answer.myToggle.interactable = false;
            if ( !autoCorrect )
            {
                answer.myToggle.colors = ColorBlock.defaultColorBlock;
            }
        }
        CalculateGroupScore();
        UpdateQuizData();
        if ( autoCorrect )
        {
            DoAutoCorrect();
        }
        SaveXML();
    }

    /// <summary>
    /// Makes every option interactable again, including the one SelectAnswer disabled to hold a
    /// UNIQUE choice, and restores the color block that does not grey options out.
    /// </summary>
    public void UnlockQuiz()
    {
        foreach (QuizAnswer answer in AnswerOptions)
        {
            answer.myToggle.interactable = true;
            answer.myToggle.colors = myColorBlock;
        }
    }

    /// <summary>
    /// ShowACImage and HideACImage switch every option's FalseCheckmark on or off without changing
    /// its sprite.
    /// </summary>
    public void ShowACImage()
    {
        foreach (QuizAnswer answer in AnswerOptions)
        {
            Transform FalseCheckmark = answer.myToggle.transform.Find("Background/FalseCheckmark");
            FalseCheckmark.gameObject.SetActive(true);
        }
    }

    public void HideACImage()
    {
        foreach (QuizAnswer answer in AnswerOptions)
        {
            Transform FalseCheckmark = answer.myToggle.transform.Find("Background/FalseCheckmark");
            FalseCheckmark.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the toggle under the canvas as the last child, matches its width to the question text,
    /// and gives it the sprites of the current type plus the stored font, size, color and checkbox
    /// size. It then appends the toggle to AnswerOptions, and the index it gets there is the one
    /// the caller wires to SelectAnswer.
    /// </summary>
    public void AddAnswer(QuizAnswer newAnswer)
    {
        newAnswer.myToggle.transform.SetParent(myCanvas.transform);
        newAnswer.myToggle.transform.SetAsLastSibling();

        RectTransform cRect = newAnswer.myToggle.GetComponent<RectTransform>();
        cRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, questionText.rectTransform.rect.width);
        Image background = cRect.transform.Find("Background").GetComponent<Image>();
        Image checkmark = background.transform.Find("Checkmark").GetComponent<Image>();
        Image falseCheckmark = background.transform.Find("FalseCheckmark").GetComponent<Image>();

        // Outside TRUEFALSE, the FalseCheckmark keeps the prefab's sprite until DoAutoCorrect sets
        // its own.
        if (QuizType != AnswerType.TRUEFALSE)
        {
            background.sprite = CheckboxBg;
            checkmark.sprite = Checkmark;
        }
        else
        {
            background.sprite = CheckboxBg;
            checkmark.sprite = TrueSign;
            falseCheckmark.sprite = FalseSign;
        }

        newAnswer.myText.font = _answerFont;
        newAnswer.myText.fontSize = _answerFontSize;
        newAnswer.myText.color = _answerFontColor;

        LayoutElement myLayout = newAnswer.myToggle.transform.Find("Background").GetComponent<LayoutElement>();
        myLayout.preferredWidth = myLayout.minHeight = myLayout.minWidth = myLayout.preferredHeight = CheckboxSize;

        AnswerOptions.Add(newAnswer);

        // Every option's FalseCheckmark is moved to the new option's x, aligning all options on
        // it.
        ACOffset = newAnswer.myToggle.transform.Find("Background/FalseCheckmark").localPosition.x;
    }

    /// <summary>
    /// For UNIQUE, clears isCorrect on every option except pos and leaves pos as it was; other
    /// types are untouched.
    /// </summary>
    public void ValidateAnswers(int pos)
    {
        if (QuizType == AnswerType.UNIQUE)
        {
            for (int j = 0; j < AnswerOptions.Count; j++)
            {
                if (j != pos) AnswerOptions[j].isCorrect = false;
            }
        }
    }

    /// <summary>
    /// UNIQUE needs one option selected, TRUEFALSE needs every option touched at least once
    /// (isAnswered), and MULTIPLE always passes; with no options, UNIQUE fails and TRUEFALSE
    /// passes.
    /// </summary>
    private bool ValidateUserAnswers()
    {
        if (QuizType == AnswerType.UNIQUE)
        {
            foreach (QuizAnswer answer in AnswerOptions)
            {
                if (answer.isSelected) return true;
            }

            return false;
        }
        else if (QuizType == AnswerType.TRUEFALSE)
        {
            foreach (QuizAnswer answer in AnswerOptions)
            {
                if (!answer.isAnswered) return false;
            }

            return true;
        }

        return true;
    }

    /// <summary>
    /// Called by each option's toggle with its index. It records the choice by type, raises Right
    /// or Wrong Answer when the choice is complete and the change switched an option on, then saves
    /// and checks the group; saving comes before isGroupComplete so this quiz's entry is counted.
    /// </summary>
    public void SelectAnswer(bool isOn, int pos)
    {
        UnifyDebugger.Log("____ QUIZ: Selected answer #"+ pos);
        // isAnswered is set for on and off changes alike; TRUEFALSE validation relies on it.
        AnswerOptions[pos].isAnswered = true;

        if (QuizType == AnswerType.UNIQUE)
        {
            if ( isOn )
            {
                answerTimestamp = DateTime.Now;
                lastAnswerSelected = AnswerOptions[pos];
                
                UnifyDebugger.Log("############ mygroup=" + myGroup);
                UnifyDebugger.Log("############ myGroup.locked=" + (myGroup != null && myGroup.locked));
                // Only the UNIQUE branch raises Any Answer, and only while the group is unlocked.
                if ( myGroup == null || !myGroup.locked )
                {
                    RaiseEvent(anyAnswerInvoker);
                    RaiseEvent(evAnyAnswer);
                }
                else
                {
                    UnifyDebugger.Log("group is locked not raising anyAnswerInvoker");
                    UnifyDebugger.Log("group is locked not raising evAnyAnswer");
                }


                // Switching the previous option off re-enters SelectAnswer with isOn false, which
                // records that option as answered and saves; this call then saves again with the
                // new choice.
                if (lastSelected != -1) 
                {
                    AnswerOptions[lastSelected].isSelected = false;
                    AnswerOptions[lastSelected].myToggle.isOn = false;
                    AnswerOptions[lastSelected].myToggle.interactable = true;
                }
                AnswerOptions[pos].isSelected = true;
                lastSelected = pos;
                // The chosen option is made non-interactable so a second click cannot switch it
                // off, keeping exactly one option selected.
                AnswerOptions[pos].myToggle.interactable = false;
            }
            else {
                UnityEngine.Debug.Log("didnt raise event isOn=false");
            }
        }

        if (QuizType == AnswerType.TRUEFALSE)
        {
            // Off means the statement is marked false, so the false sign shows; on hides it.
            AnswerOptions[pos].isSelected = isOn;
            if ( !isOn ) 
            {
                AnswerOptions[pos].myToggle.transform.Find("Background/FalseCheckmark").gameObject.SetActive(true);
            } 
            else 
            {
                AnswerOptions[pos].myToggle.transform.Find("Background/FalseCheckmark").gameObject.SetActive(false);
            }
        }

        if (QuizType == AnswerType.MULTIPLE)
        {
            AnswerOptions[pos].isSelected = isOn;
        }


        // Example: a TRUEFALSE question with three options raises no result event until all three
        // have been touched, and then only on a change that switches an option on; on other
        // changes, state is left as it was.
        if (ValidateUserAnswers())
        {
            if (isOn)
            {
                if (IsAnswerCorrect())
                {
                    state = QuizState.CORRECT;
                    if (myGroup == null || !myGroup.locked)
                    {
                        RaiseEvent(evAnswerCorrect);
                        RaiseEvent(answerCorrectInvoker);
                    } else
                    {
                        UnifyDebugger.Log("group is locked not raising evAnswerCorrect");
                        UnifyDebugger.Log("group is locked not raising answerCorrectInvoker");
                    }
                }
                else
                {
                    state = QuizState.INCORRECT;
                    if (myGroup == null || !myGroup.locked) {
                        RaiseEvent(evAnswerWrong);
                        RaiseEvent(answerWrongInvoker);
                    } else
                    {
                        UnifyDebugger.Log("group is locked not raising evAnswerWrong");
                        UnifyDebugger.Log("group is locked not raising answerWrongInvoker");
                    }
                }
            }
        }

        UpdateQuizData();
        SaveXML();
        isGroupComplete();
    }

    /// <summary>
    /// UNIQUE is right when something is selected and every selected option is correct. MULTIPLE is
    /// right when no selected option is wrong, so with correct options A and C, selecting only A
    /// counts as right. TRUEFALSE is right when each option's on state equals its isCorrect.
    /// </summary>
    public bool IsAnswerCorrect()
    {
        if (QuizType == AnswerType.UNIQUE)
        {
            bool atLeastOne = false;

            for (int i = 0; i < AnswerOptions.Count; i++)
            {
                if (AnswerOptions[i].isSelected)
                {
                    atLeastOne = true;
                    if (!AnswerOptions[i].isCorrect) return false;
                }
                
            }

            if ( atLeastOne )return true;

            return false;
        }
        else if (QuizType == AnswerType.MULTIPLE)
        {
            for (int i = 0; i < AnswerOptions.Count; i++)
            {
                if (AnswerOptions[i].isSelected && !AnswerOptions[i].isCorrect)
                {
                    return false;
                }
            }

            return true;
        }
        else if (QuizType == AnswerType.TRUEFALSE)
        {
            for (int i = 0; i < AnswerOptions.Count; i++)
            {
                if (AnswerOptions[i].isSelected != AnswerOptions[i].isCorrect)
                {
                    return false;
                }
            }

            return true;
        }

        return true;
    }

    /// <summary>
    /// Restores the background and checkmark sprites for the current type, and for TRUEFALSE also
    /// the false sign; the visibility of FalseCheckmark is left alone.
    /// </summary>
    public void ResetSprites()
    {
        if (AnswerOptions.Count > 0)
        {
            if (QuizType == AnswerType.TRUEFALSE)
            {
                foreach (QuizAnswer answer in AnswerOptions)
                {
                    answer.myToggle.transform.Find("Background").GetComponent<Image>().sprite = CheckboxBg;
                    answer.myToggle.transform.Find("Background/Checkmark").GetComponent<Image>().sprite = TrueSign;
                    answer.myToggle.transform.Find("Background/FalseCheckmark").GetComponent<Image>().sprite = FalseSign;
                }
            }
            else
            {
                foreach (QuizAnswer answer in AnswerOptions)
                {
                    answer.myToggle.transform.Find("Background").GetComponent<Image>().sprite = CheckboxBg;
                    answer.myToggle.transform.Find("Background/Checkmark").GetComponent<Image>().sprite = Checkmark;
                }
            }
        }
    }

    /// <summary>
    /// Reverses DoAutoCorrect for UNIQUE questions: the checkmark and false-sign sprites go back,
    /// the false sign is hidden and every option becomes interactable; other types are left
    /// unchanged.
    /// </summary>
    public void UndoAutoCorrect()
    {
        if (QuizType == AnswerType.UNIQUE)
        {
            foreach (QuizAnswer answer in AnswerOptions)
            {
                Image checkmark = answer.myToggle.transform.Find("Background/Checkmark").GetComponent<Image>();
                Image falseCheckmark = answer.myToggle.transform.Find("Background/FalseCheckmark").GetComponent<Image>();
                checkmark.sprite = Checkmark;
                falseCheckmark.sprite = FalseSign;
                falseCheckmark.gameObject.SetActive(false);
                answer.myToggle.interactable = true;
            }
        }
    }

    /// <summary>
    /// Copies the current answer into myQuizData; with nothing chosen yet, the answer id is empty
    /// and its version is -1. The timestamp format matches the one LoadXML parses.
    /// </summary>
    void UpdateQuizData()
    {
        myQuizData.id = identifier;
        myQuizData.id_resposta = (lastAnswerSelected != null) ? (lastAnswerSelected.id) : (string.Empty);
        myQuizData.respondida_em = answerTimestamp.ToString("yyyy-MM-dd HH:mm:ss.fff");
        myQuizData.status = (int)state;
        myQuizData.versao_pergunta = questionVersion;
        myQuizData.versao_resposta = (lastAnswerSelected != null) ? lastAnswerSelected.answerVersion : -1;
    }

    /// <summary>
    /// Without a group, the record stays only on this component.
    /// </summary>
    public void AddQuizDataToGroup()
    {
        if ( myGroup != null ) myGroup.QuizGroupData.Add(myQuizData);
    }



    /// <summary>
    /// Rejects an index outside quizesCsv and logs it as a 1-based line; a null row is logged the
    /// same way.
    /// </summary>
    public void LoadQuiz( int indiceQuizContent )
    {
        if (indiceQuizContent < 0 || indiceQuizContent >= quizesCsv.Count)
        {
            UnifyDebugger.Log("wrong csv line total lines read=" + quizesCsv.Count + " current line=" + (indiceQuizContent + 1));
            return;
        }
        QuizContent quizContent = quizesCsv[indiceQuizContent];
        if (quizContent != null)
            LoadQuiz(quizContent);
        else
            UnifyDebugger.Log("failed to read to parse csv line="+(indiceQuizContent+1));
    }
    /// <summary>
    /// Replaces the question, tags, difficulty, type and every option with the row's content. The
    /// row's right-answer indices are 1-based: option i is correct when i + 1 is listed.
    /// </summary>
    public void LoadQuiz( QuizContent quizContent )
    {
        if (quizContent == null)
        {
            UnifyDebugger.Log("failed to laod from csv");
            return;
        }

        questionTag = quizContent.tagsStr;
        Difficulty = quizContent.difficultyLevel;
        QuestionText = quizContent.question;

        // The first matching test wins. With 4 answers, {2} gives UNIQUE, {1,2,3,4} gives
        // TRUEFALSE and {1,3} gives MULTIPLE. A single answer with {1} is UNIQUE, and no right
        // indices with at least one answer leave the type unchanged.
        if (quizContent.rightAnswerIndices.Count == 1) QuizType = AnswerType.UNIQUE;
        else if (quizContent.rightAnswerIndices.Count == quizContent.answers.Count) QuizType = AnswerType.TRUEFALSE;
        else if (quizContent.rightAnswerIndices.Count > 1) QuizType = AnswerType.MULTIPLE;

        int length = AnswerOptions.Count;
        // Always deletes the first option; the count is captured first because each deletion
        // shortens the list.
        for (int i = 0; i < length; i++) DeleteAnswer(AnswerOptions[0], this);
        for (int i = 0; i < quizContent.answers.Count; i++)
        {
            QuizAnswer newAnswer = new QuizAnswer();
            newAnswer.myToggle = (Toggle)Instantiate(answerPrefab);
            newAnswer.myToggle.isOn = false;
            newAnswer.myText = newAnswer.myToggle.transform.FindChild("Label").GetComponent<Text>();

            // The id is the list index before AddAnswer and is set again to i after it; the two
            // agree because the list was emptied first.
            newAnswer.id = AnswerOptions.Count.ToString();
            int pos = Int32.Parse(i.ToString());

            // AddAnswer runs before isCorrect is set, so the sprites it picks depend on QuizType
            // alone.
            AddAnswer(newAnswer);

            newAnswer.answerText = quizContent.answers[i];
            newAnswer.id = i.ToString();
            newAnswer.answerVersion = 1;

            newAnswer.isCorrect = (quizContent.rightAnswerIndices.Contains(i + 1));

            // Listeners use the captured pos, which is the same index the option has in
            // AnswerOptions.
            AnswerOptions[i].myToggle.onValueChanged.RemoveAllListeners();
            AnswerOptions[i].myToggle.onValueChanged.AddListener(delegate (bool value) { SelectAnswer(value, pos); });
        }

        if (randomizeAnswers)
        {
            UnifyDebugger.Log("randomizing answers");
            foreach (Toggle tic in transform.GetComponentsInChildren<Toggle>())
            {
                // The seed is reset from the current time on each pass, before the new index is
                // drawn.
                UnityEngine.Random.seed = DateTime.Now.GetHashCode();
                int rand = UnityEngine.Random.Range(1, transform.childCount);
                tic.transform.SetSiblingIndex(rand);
            }
        }
    }

    /// <summary>
    /// Destroys the toggle's GameObject at once rather than at the end of the frame, then drops the
    /// option from the component's list.
    /// </summary>
    void DeleteAnswer(QuizAnswer ans, QuizComponent myComponent)
    {
        DestroyImmediate(ans.myToggle.gameObject);
        myComponent.AnswerOptions.Remove(ans);
    }

    /// <summary>
    /// Builds an option from the component's prefab with the next free index as its id; it adds no
    /// listener.
    /// </summary>
    void CreateNewAnswer(QuizComponent myComponent)
    {
        QuizAnswer newAnswer = new QuizAnswer();
        newAnswer.myToggle = (Toggle)Instantiate(myComponent.answerPrefab);
        newAnswer.myToggle.isOn = false;
        newAnswer.myText = newAnswer.myToggle.transform.FindChild("Label").GetComponent<Text>();
        newAnswer.id = myComponent.AnswerOptions.Count.ToString();
        myComponent.AddAnswer(newAnswer);
    }

    /// <summary>
    /// Saves the state of the quiz to an XML file.
    /// </summary>
    public void SaveXML()
    {
        if ( !startFinished ) return;//to prevent the quiz component to save its default state on its first start(group.quizes to be fetched first to accounterise it as member of it)

        // If the file exists, it is loaded and only this group's and this quiz's parts are
        // updated, creating any root, group, quiz, attribute or element that is missing; otherwise
        // a new document with one root, one group and this quiz is built.
        XmlDocument xmlDoc = new XmlDocument();

        if (CheckFileExists(answersXML))
        {
            xmlDoc = ReadFile(answersXML);


            XmlNode rootNode;
            // Outside the editor, the root must carry this package's prefix in pkg; in the editor,
            // the first Questions element is used.
            if (!Application.isEditor)
            {
                rootNode = xmlDoc.SelectSingleNode("Questions[@pkg=\"" + AppController.CurrentPackage.data.prefix + "\"]");
            }
            else
            {
                rootNode = xmlDoc.SelectSingleNode("Questions");
            }
            // A missing root is created with the package prefix in its pkg attribute.
            if (rootNode == null)
            {
                rootNode = xmlDoc.CreateElement("Questions");
                XmlAttribute rootAttr = xmlDoc.CreateAttribute("pkg");
                rootAttr.Value = AppController.CurrentPackage.data.prefix;
                rootNode.Attributes.Append(rootAttr);
                xmlDoc.AppendChild(rootNode);
            }

            // The group's locked attribute is rewritten on every save, so the file follows
            // myGroup.locked, or False without a group.
            XmlNode groupNode = rootNode.SelectSingleNode("Group[@name=\"" + groupId + "\"]");
            if (groupNode == null)
            {
                groupNode = xmlDoc.CreateElement("Group");

                XmlAttribute groupNameAttr = xmlDoc.CreateAttribute("name");
                groupNameAttr.Value = groupId;
                groupNode.Attributes.Append(groupNameAttr);

                XmlAttribute lockedAttr = xmlDoc.CreateAttribute("locked");
                if (myGroup == null)
                {
                    lockedAttr.Value = false.ToString();
                }
                else
                {
                    lockedAttr.Value = myGroup.locked.ToString();
                }
                groupNode.Attributes.Append(lockedAttr);

                rootNode.AppendChild(groupNode);
            }
            else
            {
                // An existing group keeps its entries; only its name and locked attributes are
                // rewritten.
                XmlAttribute groupNameAttr = (XmlAttribute)groupNode.Attributes.GetNamedItem("name");
                groupNameAttr.Value = groupId;
                XmlAttribute lockedAttr = (XmlAttribute)groupNode.Attributes.GetNamedItem("locked");
                if (myGroup == null)
                {
                    lockedAttr.Value = false.ToString();
                }
                else
                {
                    lockedAttr.Value = myGroup.locked.ToString();
                }
            }

            // Each quiz is found by guid; its identifier, state and version are stored as
            // attributes, and its answer as child elements.
            XmlNode quizNode = groupNode.SelectSingleNode("Quiz[@guid=\"" + guid.ToString() + "\"]");
            if (quizNode == null)
            {
                quizNode = xmlDoc.CreateElement("Quiz");

                XmlAttribute guidAttr = xmlDoc.CreateAttribute("guid");
                guidAttr.Value = guid;
                quizNode.Attributes.Append(guidAttr);


                XmlAttribute idAttr = xmlDoc.CreateAttribute("id");
                idAttr.Value = identifier;
                quizNode.Attributes.Append(idAttr);

                XmlAttribute stateAttr = xmlDoc.CreateAttribute("state");
                stateAttr.Value = state.ToString();
                quizNode.Attributes.Append(stateAttr);

                XmlAttribute versionAttr = xmlDoc.CreateAttribute("version");
                versionAttr.Value = questionVersion.ToString();
                quizNode.Attributes.Append(versionAttr);

                groupNode.AppendChild(quizNode);

                // With four options where B is correct and C is selected, Answers holds "0010",
                // Results "1001" and Template "0100".
                XmlNode answerNode = xmlDoc.CreateElement("Answers");

                XmlAttribute answerTimestamp = xmlDoc.CreateAttribute("timestamp");
                answerTimestamp.Value = myQuizData.respondida_em;
                answerNode.Attributes.Append(answerTimestamp);

                XmlAttribute answerVersion = xmlDoc.CreateAttribute("version");
                answerVersion.Value = myQuizData.versao_resposta.ToString();
                answerNode.Attributes.Append(answerVersion);

                XmlAttribute answerId = xmlDoc.CreateAttribute("id");
                answerId.Value = myQuizData.id_resposta;
                answerNode.Attributes.Append(answerId);

                answerNode.InnerText = GivenAnswersString();
                quizNode.AppendChild(answerNode);

                XmlNode resultsNode = xmlDoc.CreateElement("Results");
                resultsNode.InnerText = CorrectAnswersString();
                quizNode.AppendChild(resultsNode);

                XmlNode stateNode = xmlDoc.CreateElement("Template");
                stateNode.InnerText = TemplateString();
                quizNode.AppendChild(stateNode);

                XmlNode difficultyNode = xmlDoc.CreateElement("Difficulty");
                difficultyNode.InnerText = Difficulty.ToString();
                quizNode.AppendChild(difficultyNode);
            }
            else
            {
                // An entry missing an attribute or element gets it created before the value is
                // overwritten.
                XmlAttribute idAttr = (XmlAttribute)quizNode.Attributes.GetNamedItem("id");
                if (idAttr == null)
                {
                    idAttr = xmlDoc.CreateAttribute("id");
                    quizNode.Attributes.Append(idAttr);
                }
                idAttr.Value = identifier;

                XmlAttribute stateAttr = (XmlAttribute)quizNode.Attributes.GetNamedItem("state");
                if (stateAttr == null)
                {
                    stateAttr = xmlDoc.CreateAttribute("state");
                    quizNode.Attributes.Append(stateAttr);
                }
                stateAttr.Value = state.ToString();

                XmlAttribute versionAttr = (XmlAttribute)quizNode.Attributes.GetNamedItem("version");
                if (versionAttr == null)
                {
                    versionAttr = xmlDoc.CreateAttribute("version");
                    quizNode.Attributes.Append(versionAttr);
                }
                versionAttr.Value = questionVersion.ToString();

                XmlNode answerNode = quizNode.SelectSingleNode("./Answers");
                if (answerNode == null)
                {
                    answerNode = xmlDoc.CreateElement("Answers");
                    quizNode.AppendChild(answerNode);
                }

                answerNode.InnerText = GivenAnswersString();

                XmlAttribute answerId = (XmlAttribute)answerNode.Attributes.GetNamedItem("id");
                if (answerId == null)
                {
                    answerId = xmlDoc.CreateAttribute("id");
                    answerNode.Attributes.Append(answerId);
                }
                answerId.Value = myQuizData.id_resposta;

                XmlAttribute timeStamp = (XmlAttribute)answerNode.Attributes.GetNamedItem("timestamp");
                if (timeStamp == null)
                {
                    timeStamp = xmlDoc.CreateAttribute("timestamp");
                    answerNode.Attributes.Append(timeStamp);
                }
                timeStamp.Value = myQuizData.respondida_em;

                XmlAttribute answerVersion = (XmlAttribute)answerNode.Attributes.GetNamedItem("version");
                if (answerVersion == null)
                {
                    answerVersion = xmlDoc.CreateAttribute("version");
                    answerNode.Attributes.Append(answerVersion);
                }
                answerVersion.Value = myQuizData.versao_resposta.ToString();

                XmlNode resultsNode = quizNode.SelectSingleNode("./Results");
                if (resultsNode == null)
                {
                    resultsNode = xmlDoc.CreateElement("Results");
                    quizNode.AppendChild(resultsNode);
                }
                resultsNode.InnerText = CorrectAnswersString();

                XmlNode stateNode = quizNode.SelectSingleNode("./Template");
                if (stateNode == null)
                {
                    stateNode = xmlDoc.CreateElement("Template");
                    quizNode.AppendChild(stateNode);
                }
                stateNode.InnerText = TemplateString();

                XmlNode difficultyNode = quizNode.SelectSingleNode("./Difficulty");
                if (difficultyNode == null)
                {
                    difficultyNode = xmlDoc.CreateElement("Difficulty");
                    quizNode.AppendChild(difficultyNode);
                }
                difficultyNode.InnerText = Difficulty.ToString();
            }
        }
        else
        {
            if (!CheckDirectoryExists(componentPersistentFolder))
            {
                CreateDirectory(componentPersistentFolder);
            }

            // A new file's root gets pkg "Editor" when no package is loaded.
            XmlNode rootNode = xmlDoc.CreateElement("Questions");
            XmlAttribute rootAttr = xmlDoc.CreateAttribute("pkg");
            rootAttr.Value = (AppController.CurrentPackage == null)? ("Editor"):(AppController.CurrentPackage.data.prefix);
            rootNode.Attributes.Append(rootAttr);
            xmlDoc.AppendChild(rootNode);

            UnifyDebugger.Log(groupId);
            XmlNode groupNode = xmlDoc.CreateElement("Group");

            XmlAttribute groupNameAttr = xmlDoc.CreateAttribute("name");
            groupNameAttr.Value = groupId;
            groupNode.Attributes.Append(groupNameAttr);

            XmlAttribute lockedAttr = xmlDoc.CreateAttribute("locked");
            if (myGroup == null)
            {
                lockedAttr.Value = false.ToString();
            }
            else
            {
                lockedAttr.Value = myGroup.locked.ToString();
            }
            groupNode.Attributes.Append(lockedAttr);

            rootNode.AppendChild(groupNode);

            XmlNode quizNode = xmlDoc.CreateElement("Quiz");

            XmlAttribute guidAttr = xmlDoc.CreateAttribute("guid");
            guidAttr.Value = guid;
            quizNode.Attributes.Append(guidAttr);

            XmlAttribute idAttr = xmlDoc.CreateAttribute("id");
            idAttr.Value = identifier;
            quizNode.Attributes.Append(idAttr);

            XmlAttribute stateAttr = xmlDoc.CreateAttribute("state");
            stateAttr.Value = state.ToString();
            quizNode.Attributes.Append(stateAttr);

            XmlAttribute versionAttr = xmlDoc.CreateAttribute("version");
            versionAttr.Value = questionVersion.ToString();
            quizNode.Attributes.Append(versionAttr);

            groupNode.AppendChild(quizNode);

            XmlNode answerNode = xmlDoc.CreateElement("Answers");
            answerNode.InnerText = GivenAnswersString();
            quizNode.AppendChild(answerNode);

            XmlAttribute answerId = xmlDoc.CreateAttribute("id");
            answerId.Value = myQuizData.id_resposta;
            answerNode.Attributes.Append(answerId);

            XmlAttribute answerTimestamp = xmlDoc.CreateAttribute("timestamp");
            answerTimestamp.Value = myQuizData.respondida_em;
            answerNode.Attributes.Append(answerTimestamp);

            XmlAttribute answerVersion = xmlDoc.CreateAttribute("version");
            answerVersion.Value = myQuizData.versao_resposta.ToString();
            answerNode.Attributes.Append(answerVersion);

            XmlNode resultsNode = xmlDoc.CreateElement("Results");
            resultsNode.InnerText = CorrectAnswersString();
            quizNode.AppendChild(resultsNode);

            XmlNode stateNode = xmlDoc.CreateElement("Template");
            stateNode.InnerText = TemplateString();
            quizNode.AppendChild(stateNode);

            XmlNode difficultyNode = xmlDoc.CreateElement("Difficulty");
            difficultyNode.InnerText = Difficulty.ToString();
            quizNode.AppendChild(difficultyNode);
        }

        // The whole document is written back; SaveFile skips the write if it equals the last one.
        SaveFile(answersXML, xmlDoc.OuterXml);
        UnifyDebugger.Log("Answers saved to: " + answersXML);
    }

    /// <summary>
    /// Loads the state of the quiz from its XML state file.
    /// </summary>
    public void LoadXML()
    {
        // Does nothing when answers.xml is absent or holds no Group element named by groupId.
        if (CheckFileExists(answersXML))
        {
            UnifyDebugger.Log("Loading " + answersXML);
            XmlDocument xmlDoc = ReadFile(answersXML);

            XmlNode groupNode;
            // Outside the editor, only the root whose pkg matches the current package is searched.
            if (!Application.isEditor)
            {
                UnifyDebugger.Log("Not Editor");
                groupNode = xmlDoc.SelectSingleNode("/Questions[@pkg=\"" + AppController.CurrentPackage.data.prefix + "\"]/Group[@name=\"" + groupId + "\"]");
            }
            else
            {
                UnifyDebugger.Log("Editor");
                groupNode = xmlDoc.SelectSingleNode("/Questions/Group[@name=\"" + groupId + "\"]");
            }

            if (groupNode == null)
            {
                UnifyDebugger.Log("Quiz group not found.");
                return;
            }

            // bool.Parse reads the "True" or "False" that SaveXML writes; a locked group locks its
            // members at once.
            XmlNode lockedAttr = groupNode.Attributes.GetNamedItem("locked");
            if ( myGroup != null && lockedAttr != null) 
                {
                    myGroup.locked = bool.Parse(lockedAttr.Value);
                    UnifyDebugger.Log("################mygroup.locked = " + myGroup.locked);
                    if(myGroup.locked) {
                        myGroup.LockQuizes();
                    } 
                }

            XmlNode quizNode = groupNode.SelectSingleNode("./Quiz[@guid=\"" + guid.ToString() + "\"]");
            if (quizNode != null)
            {
                // A CSV bank draws a row on each opening: the row that the saved Template and
                // Difficulty fit is loaded again, so the saved answer goes back on its own options.
                if (populateType == QuizPopulateType.CSV)
                    LoadQuiz(quizesCsv.Find(q => q.difficultyLevel.ToString() == quizNode.SelectSingleNode("./Difficulty").InnerText
                        && string.Concat(q.answers.Select((a, i) => q.rightAnswerIndices.Contains(i + 1) ? "1" : "0")) == quizNode.SelectSingleNode("./Template").InnerText));
                XmlNode answerNode = quizNode.SelectSingleNode("./Answers");
                if (answerNode != null)
                {
                    // ParseAnswerString switches saved options on, and each switch runs
                    // SelectAnswer, which sets isSelected, lastSelected and state again for the
                    // restored choice.
                    ParseAnswerString(answerNode.InnerText);
                }
                XmlAttribute timestamp = (XmlAttribute)answerNode.Attributes.GetNamedItem("timestamp");
                if (timestamp != null)
                {
                    // Parsed with the same pattern that UpdateQuizData writes, in the invariant
                    // culture.
                    answerTimestamp = System.DateTime.ParseExact(timestamp.Value, "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                }
                else {
                    answerTimestamp = System.DateTime.Now;
                }

                // A state value other than CORRECT or INCORRECT leaves state as it is.
                XmlNode stateNode = quizNode.Attributes.GetNamedItem("state");
                if (stateNode != null)
                {
                    if (string.Equals(stateNode.Value, QuizState.CORRECT.ToString()))
                    {
                        state = QuizState.CORRECT;
                    }
                    if (string.Equals(stateNode.Value, QuizState.INCORRECT.ToString()))
                    {
                        state = QuizState.INCORRECT;
                    }
                    // An answered quiz comes back locked. In a group only its toggles lock: the group
                    // is locked and scored when it is complete or by its Lock action.
                    if (state != QuizState.UNANSWERED)
                    {
                        if (myGroup == null) LockAnswers();
                        else foreach (QuizAnswer answer in AnswerOptions) answer.myToggle.interactable = false;
                    }
                }
            }


            // Raised on every load of a locked group, after the saved answers have been restored.
            if (myGroup != null && myGroup.locked)
            {
                RaiseQuizGroupAlreadyCompleted();
            }
        }
    }

    /// <summary>
    /// Returns a string with the contents of the XML file
    /// </summary>
    public static string GetXML()
    {
        // Reads the current package's file, returning an empty string when the file is absent or
        // holds no content.
        return GetXML(notebookPrefix);
    }
    /// <summary>
    /// Builds the same path as answersXML, for any package prefix.
    /// </summary>
    public static string GetXML(string pkgPrefix)
    {
        string quizXMLPath = Application.persistentDataPath + "/UserData/" + pkgPrefix + "/QuizesAndQuestions/" + "answers.xml";

        if (!CheckFileExists(quizXMLPath)) return string.Empty;

        XmlDocument doc = ReadFile(quizXMLPath);

        if (doc != null) return doc.OuterXml;

        return string.Empty;
    }
    /// <summary>
    /// Saves an XML file with a given string as contents. Also loads this contents for in-game usage.
    /// </summary>
    public static void SetXML(string newXML)
    {
        SetXML(newXML, notebookPrefix);
    }
    /// <summary>
    /// Deletes the existing file first, then writes newXML; null or empty input only deletes, which
    /// clears the package's saved answers.
    /// </summary>
    public static void SetXML(string newXML, string pkgPrefix)
    {
        string savePath = Application.persistentDataPath + "/UserData/" + pkgPrefix + "/QuizesAndQuestions/";
        string quizAnswersXMLPath = savePath + "answers.xml";

        if (!CheckDirectoryExists(savePath)) CreateDirectory(savePath);

        if (CheckFileExists(quizAnswersXMLPath)) DeleteFile(quizAnswersXMLPath);

        if (string.IsNullOrEmpty(newXML)) return;

        SaveFile(quizAnswersXMLPath, newXML);
    }

    /// <summary>
    /// Removes only this quiz's entry; when one was removed, the group is unlocked both in memory
    /// and in the file. The document is saved even when nothing changed, and SaveFile drops that
    /// write if it matches the last one.
    /// </summary>
    public void EraseQuizAnswers()
    {
        if (CheckFileExists(answersXML))
        {
            UnifyDebugger.Log("Loading " + answersXML);
            XmlDocument xmlDoc = ReadFile(answersXML);

            XmlNode groupNode;
            if (!Application.isEditor)
            {
                UnifyDebugger.Log("Not Editor");
                groupNode = xmlDoc.SelectSingleNode("/Questions[@pkg=\"" + AppController.CurrentPackage.data.prefix + "\"]/Group[@name=\"" + groupId + "\"]");
            }
            else
            {
                UnifyDebugger.Log("Editor");
                groupNode = xmlDoc.SelectSingleNode("/Questions/Group[@name=\"" + groupId + "\"]");
            }

            if (groupNode == null)
            {
                UnifyDebugger.Log("Quiz group not found.");
                return;
            }

            XmlNode quizNode = groupNode.SelectSingleNode("./Quiz[@guid=\"" + guid.ToString() + "\"]");
            if (quizNode != null)
            {
                groupNode.RemoveChild(quizNode);
                XmlNode lockedAttr = groupNode.Attributes.GetNamedItem("locked");
                if ( myGroup != null && lockedAttr != null) 
                {
                    myGroup.locked = false;
                    lockedAttr.Value = false.ToString();
                }
            }

            SaveFile(answersXML, xmlDoc.OuterXml);
        }
    }

    /// <summary>
    /// Removes this quiz's whole Group element, with every member's entries, from the package root.
    /// </summary>
    public void EraseAllGroupAnswers()
    {
        if (CheckFileExists(answersXML))
        {
            UnifyDebugger.Log("Loading " + answersXML);
            XmlDocument xmlDoc = ReadFile(answersXML);

            XmlNode groupNode;
            if (!Application.isEditor)
            {
                UnifyDebugger.Log("Not Editor");
                groupNode = xmlDoc.SelectSingleNode("/Questions[@pkg=\"" + AppController.CurrentPackage.data.prefix + "\"]/Group[@name=\"" + groupId + "\"]");
            }
            else
            {
                UnifyDebugger.Log("Editor");
                groupNode = xmlDoc.SelectSingleNode("/Questions/Group[@name=\"" + groupId + "\"]");
            }

            if (groupNode == null)
            {
                UnifyDebugger.Log("Quiz group not found.");
                return;
            }

            XmlNode rootNode;
            if (!Application.isEditor)
            {
                rootNode = xmlDoc.SelectSingleNode("/Questions[@pkg=\"" + AppController.CurrentPackage.data.prefix + "\"]");
            }
            else
            {
                rootNode = xmlDoc.SelectSingleNode("Questions");
            }
            rootNode.RemoveChild(groupNode);

            SaveFile(answersXML, xmlDoc.OuterXml);
        }
    }

    /// <summary>
    /// Static variant that takes the group name; it ignores the pkg attribute and uses the current
    /// package's file.
    /// </summary>
    public static void EraseGroupAnswers(string IDToErase)
    {
        if (CheckFileExists(answersXML))
        {
            XmlDocument xmlDoc = ReadFile(answersXML);

            XmlNode groupNode = xmlDoc.SelectSingleNode("/Questions/Group[@name=\"" + IDToErase + "\"]");

            if (groupNode == null)
            {
                UnifyDebugger.Log("Quiz group not found.");
                return;
            }

            XmlNode rootNode = xmlDoc.SelectSingleNode("/Questions");
            rootNode.RemoveChild(groupNode);

            UnifyDebugger.Log("Removed group " + IDToErase);
            SaveFile(answersXML, xmlDoc.OuterXml);
        }
    }

    /// <summary>
    /// Builds one character per option, '1' for selected: selecting the second and fourth of four
    /// options gives "0101". It also leaves lastSelected at the last selected index.
    /// </summary>
    public string GivenAnswersString()
    {
        string result = string.Empty;
        for (int i = 0; i < AnswerOptions.Count; i++)
        {
            if (AnswerOptions[i].isSelected)
            {
                result += "1";
                lastSelected = i;
            }
            else
            {
                result += "0";
            }
        }

        UnifyDebugger.Log("Answers: " + result);

        return result;
    }

    /// <summary>
    /// Walks the saved string rather than the options, so the string must not be longer than
    /// AnswerOptions. A '1' switches the option on, which runs SelectAnswer; a '0' clears
    /// isSelected without switching the toggle off and, for TRUEFALSE, shows the false sign.
    /// </summary>
    public void ParseAnswerString(string answers)
    {
        for (int i = 0; i < answers.Length; i++)
        {
            if (answers[i] == '1')
            {
                AnswerOptions[i].isSelected = true;
                AnswerOptions[i].myToggle.isOn = true;
                lastAnswerSelected = AnswerOptions[i];
            }

            else
            {
                AnswerOptions[i].isSelected = false;
                if (QuizType == AnswerType.TRUEFALSE)
                {
                    AnswerOptions[i].myToggle.transform.Find("Background/FalseCheckmark").gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Writes '1' where selection matches correctness: with three options, correct {A} and selected
    /// {B} give "001". For MULTIPLE this is stricter than IsAnswerCorrect, since an unselected
    /// correct option writes 0 and makes the saved entry wrong.
    /// </summary>
    public string CorrectAnswersString()
    {
        string result = string.Empty;
        for (int i = 0; i < AnswerOptions.Count; i++)
        {
            if (AnswerOptions[i].isSelected == AnswerOptions[i].isCorrect)
            {
                result += "1";
            }
            else
            {
                result += "0";
            }
        }

        return result;
    }

    /// <summary>
    /// Marks correct options with '1'; LoadXML builds the same string from each CSV row's indices
    /// to recognize the saved row.
    /// </summary>
    public string TemplateString()
    {
        string result = string.Empty;
        for (int i = 0; i < AnswerOptions.Count; i++)
        {
            if (AnswerOptions[i].isCorrect)
            {
                result += "1";
            }
            else
            {
                result += "0";
            }
        }

        return result;
    }

    /// <summary>
    /// Returns "Quiz" for every instance.
    /// </summary>
    public override string name
    {
        get { return "Quiz"; }
    }

    /// <summary>
    /// Built once on first read by copying the base list and adding the quiz actions; Add throws if
    /// the base list already holds one of these keys.
    /// </summary>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>(base.actionsList)
                {
                    { ResetQuizActionName,     ResetQuiz },
                    { "Lock Group",            LockAnswers},
                    { ResetGroupActionName,    ResetGroup },
                    { LoadCsvActionName,       LoadQuizFromCsvFile},
                    { autoCorrectionActionName,DoAutoCorrect},
                };
            }
            return _actionsList;
        }
    }

    /// <summary>
    /// The event keys start with null handlers; the list is built once, like actionsList.
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList)
                {
                    { evAnswerCorrect,  null },
                    { evAnswerWrong,    null },
                    { evGroupAced,      null },
                    { evGroupPassed,    null },
                    { evGroupFailed,    null },
                    { evGroupComplete,  null },
                    { evAutoCorrected,  null },
                    { quizGroupAlreadyCompletedName, null },
                };
            }
            return _eventsList;
        }
    }

    /// <summary>
    /// There is no collider; the component's size comes from the canvas RectTransform in
    /// GetMainSize.
    /// </summary>
    public override BoxCollider GetMainCollider()
    {
        return null;
    }

    public override Vector2 GetMainSize()
    {
        return myCanvas.GetComponent<RectTransform>().rect.size;
    }

    /// <summary>
    /// These overrides are empty: the quiz has no revert, cluster, collider or mesh handling of its
    /// own.
    /// </summary>
    public override void OnRevert()
    {

    }
    public override void OnCluster()
    {
    }
    public override void OnInstantiate()
    {
        base.OnInstantiate();
    }

    protected override void HideColliders_Child()
    {

    }

    protected override void HideMeshes()
    {

    }
    public override void UpdateCollider()
    {
    }

    /// <summary>
    /// Rebuilds group membership from every quiz and written question under LessonPageRoot,
    /// inactive ones included. A member whose group cannot be found, including one with no group at
    /// all, is removed from the manager unless its groupId is the first group name; found members
    /// are added again with their weight. It saves once at the end if anything changed, and with no
    /// quizzes on the page it returns before handling written questions.
    /// </summary>
    public static void ProcessQuizGroups()
    {
        QuizComponent[] quizes = GameObject.Find("LessonPageRoot").GetComponentsInChildren<QuizComponent>(true);
        WrittenQuestionComponent[] questions = GameObject.Find("LessonPageRoot").GetComponentsInChildren<WrittenQuestionComponent>(true);
        string[] groups = QuizGroupsManager.instance.GetGroupNames();

        if (quizes == null || quizes.Length == 0)
            return;

        bool toSave = false;

        for (int i = 0; i < quizes.Length; i++)
        {
            int index = -1;
            try
            {
                // A null group throws here; the exception is logged and the index stays -1.
                index = QuizGroupsManager.instance.FindGroupIndex(quizes[i].myGroup.Guid);
            }catch(Exception e)
            {
                UnifyDebugger.Log(e);
            }
            
            if (index < 0)
            {
                if (!string.Equals(quizes[i].groupId, groups[0]))
                {
                    UnifyDebugger.Log("Quiz with ID = \"" + quizes[i].identifier + "\" is assigned to invalid group \""
                                     + quizes[i].groupId + "\". You probably forgot to reassign groups after removing one.");
                    QuizGroupsManager.instance.RemoveQuiz(quizes[i].guid);
                    toSave = true;
                }
            }
            else
            {
                string myGroupName = groups[index];
                UnifyDebugger.Log("Adding " + quizes[i].identifier + " to " + myGroupName);

                QuizGroupsManager.instance.AddQuizTo(myGroupName, quizes[i].guid, quizes[i].ScoreWeight);

                toSave = true;
            }
        }

        for (int i = 0; i < questions.Length; i++)
        {
            int index = -1;
            try
            {
                index = QuizGroupsManager.instance.FindGroupIndex(questions[i].myGroup.Guid);
            }
            catch (Exception e)
            {
                UnifyDebugger.Log(" error on ProcessQuizGroups " + e.Message);
            }

            if (index < 0)
            {
                if (!string.Equals(questions[i].groupId, groups[0]))
                {
                    UnifyDebugger.Log("Question with ID = \"" + questions[i].identifier + "\" is assigned to invalid group \""
                                     + questions[i].groupId + "\". You probably forgot to reassign groups after removing one.");
                    QuizGroupsManager.instance.RemoveQuiz(questions[i].guid);
                    toSave = true;
                }
            }
            else
            {
                string myGroupName = groups[index];
                UnifyDebugger.Log("Adding " + questions[i].identifier + " to " + myGroupName);

                QuizGroupsManager.instance.AddQuizTo(myGroupName, questions[i].guid, questions[i].ScoreWeight);

                toSave = true;
            }
        }

        if (toSave) QuizGroupsManager.instance.SaveXML();
    }
    /// <summary>
    /// On the web player, the contents come from PlayerPrefs keyed by the path; empty contents give
    /// an empty document, and malformed contents make LoadXml throw.
    /// </summary>
    public static XmlDocument ReadFile(string xmlPath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        string xmlContents;

        if (Application.isWebPlayer) xmlContents = PlayerPrefs.GetString(xmlPath, string.Empty);
        else xmlContents = IDEFileUtil.ReadAllText(xmlPath);

        if (!string.IsNullOrEmpty(xmlContents)) xmlDoc.LoadXml(xmlContents);

        return xmlDoc;
    }

    /// <summary>
    /// Writes to disk, or to PlayerPrefs on the web player; a call with the same path and contents
    /// as the last one returns without writing.
    /// </summary>
    public static void SaveFile(string xmlPath, string xmlContents)
    {
        if (xmlPath == lastXmlPath && xmlContents == lastXmlContents) return;

        lastXmlPath = xmlPath;
        lastXmlContents = xmlContents;

        if (!Application.isWebPlayer) { UnifyDebugger.Log("Salvando count = "+(++savecount)); IDEFileUtil.WriteAllText(xmlPath, xmlContents); }
        else PlayerPrefs.SetString(xmlPath, xmlContents);
    }

    /// <summary>
    /// On the web player, a file exists when PlayerPrefs has the path as a key.
    /// </summary>
    public static bool CheckFileExists(string xmlPath)
    {
        return (Application.isWebPlayer) ? (PlayerPrefs.HasKey(xmlPath)) : (IDEFileUtil.FileExists(xmlPath));
    }

    /// <summary>
    /// Always true on the web player, where no directories are used; CreateDirectory does nothing
    /// there either.
    /// </summary>
    public static bool CheckDirectoryExists(string xmlPath)
    {
        return (Application.isWebPlayer) || (IDEFileUtil.DirectoryExists(xmlPath));
    }

    private static void CreateDirectory(string xmlPath)
    {
        if (!Application.isWebPlayer) IDEFileUtil.CreateDirectory(xmlPath);
    }

    /// <summary>
    /// Removes the file, or the PlayerPrefs key on the web player.
    /// </summary>
    private static void DeleteFile(string xmlPath)
    {
        if (!Application.isWebPlayer) IDEFileUtil.FileDelete(xmlPath);
        else PlayerPrefs.DeleteKey(xmlPath);
    }
}
