using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System;
using UnityEngine.UI;

public class WrittenQuestionComponent : BaseComponent
{

	public QuizGroup myGroup;
	public Canvas myCanvas;
    public Text questionText;
    public InputField userInput;
	public string groupId;
	public Button ACButton;
	public Color wrongTextColor;
	public Color normalTextColor;
	public Image ACImage;
    public Sprite ACWrong;
    public Sprite ACRight;
	public bool ShowFeedback;
	public bool ShowCorrect;
	public bool autoCompleteGroup;
	[HideInInspector]
    [SerializeField]
	public QuizComponent.QuizState state;

	public bool lockAfterAnswer;

	public enum AnswerType {
		EXACTLY,
		CONTAINS
	}

	public enum DifficultyLevel {
		NONE,
		EASY,
		MEDIUM,
		HARD
	}		public DifficultyLevel Difficulty ;

	[SerializeField][HideInInspector]	private List<QuestionAnswer> _answerOptions;
	[SerializeField][HideInInspector]   private WrittenQuestionComponent.AnswerType _quizType;
	private string UserAnswer;
	private string AutoCorrectAnswer;
	// True while ShowAnswer has the template in the field in place of UserAnswer.
	private bool showingCorrectAnswer;

	#region Events
    private	System.EventHandler<System.EventArgs>	answerCorrectInvoker;
    private	System.EventHandler<System.EventArgs>	answerWrongInvoker;
    private	System.EventHandler<System.EventArgs>	anyAnswerInvoker;
    private	System.EventHandler<System.EventArgs>	groupAcedInvoker;
    private	System.EventHandler<System.EventArgs>	groupPassedInvoker;
    private	System.EventHandler<System.EventArgs>	groupFailedInvoker;
	private	System.EventHandler<System.EventArgs>	groupCompletedInvoker;
	
	public static readonly string evAnswerCorrect = "Right Answer Selected";
	public static readonly string evAnswerWrong   = "Wrong Answer Selected";
	public static readonly string evAnyAnswer	  = "Any Answer Selected";
	public static readonly string evGroupAced     = "Quiz Group: 100% Score";
	public static readonly string evGroupPassed   = "Quiz Group: Passed";
	public static readonly string evGroupFailed   = "Quiz Group: Failed";
	public static readonly string evGroupComplete = "Quiz Group: Completed";
	public static readonly string evAutoCorrected = "Quiz Group: AutoCorrect Done";
	
	private const string answerCorrectEventName		= "Right Answer Selected";
	private const string answerCorrectEventDesc		= "The correct answer for this question has been selected";
	private const string answerWrongEventName		= "Wrong Answer Selected";
	private const string answerWrongEventDesc		= "One of the wrong answers for this question has been selected";
	private const string anyAnswerEventName			= "Any Answer Selected";
	private const string anyAnswerEventDesc			= "Any of the answers of this question has been selected";
	private const string groupAcedEventName			= "Quiz Group: 100% Score";
	private const string groupAcedEventDesc			= "The Group containing this question has been completed and all answers are correct";
	private const string groupPassedEventName		= "Quiz Group: Passed";
	private const string groupPassedEventDesc		= "The Group containing this question has been completed and the total score is greater than the passing grade defined for that group";
	private const string groupFailedEventName		= "Quiz Group: Failed";
	private const string groupFailedEventDesc		= "The Group containing this question has been completed and the total score is lower than the passing grade defined for that group";
	private const string groupCompletedEventName	= "Quiz Group: Completed";
	private const string groupCompletedEventDesc	= "The group containing this question has been completed";

	[SuperTriggerEvent(answerCorrectEventName,answerCorrectEventDesc)] public event System.EventHandler<System.EventArgs> answerCorrectEvent { add { answerCorrectInvoker += value; } remove { answerCorrectInvoker -= value; } }
	[SuperTriggerEvent(answerWrongEventName, answerWrongEventDesc)] public event System.EventHandler<System.EventArgs> answerWrongEvent { add { answerWrongInvoker += value; } remove { answerWrongInvoker -= value; } }
	[SuperTriggerEvent(anyAnswerEventName, anyAnswerEventDesc)] public event System.EventHandler<System.EventArgs> anyAnswerEvent { add { anyAnswerInvoker += value; } remove { anyAnswerInvoker -= value; } }
	[SuperTriggerEvent(groupAcedEventName, groupAcedEventDesc)] public event System.EventHandler<System.EventArgs> groupAcedEvent { add { groupAcedInvoker += value; } remove { groupAcedInvoker -= value; } }
	[SuperTriggerEvent(groupPassedEventName, groupPassedEventDesc)] public event System.EventHandler<System.EventArgs> groupPassedEvent { add { groupPassedInvoker += value; } remove { groupPassedInvoker -= value; } }
	[SuperTriggerEvent(groupFailedEventName, groupFailedEventDesc)] public event System.EventHandler<System.EventArgs> groupFailedEvent { add { groupFailedInvoker += value; } remove { groupFailedInvoker -= value; } }
	[SuperTriggerEvent(groupCompletedEventName, groupCompletedEventDesc)] public event System.EventHandler<System.EventArgs> groupCompletedEvent { add { groupCompletedInvoker += value; } remove { groupCompletedInvoker -= value; } }
	
	#endregion

	#region Action Names
	private const string SaveAnswersActionName		= "Save Answers";
	private const string SaveAnswersActionDesc		= "Description for the <b>Save Answers</b> action.";
	private const string EraseAnswersActionName		= "Erase Answers";
	private const string EraseAnswersActionDesc		= "Description for the <b>Erase Answers</b> action.";
	private const string LockQuizActionName			= "Lock Question";
	private const string LockQuizActionDesc			= "Description for the <b>Lock Question</b> action.";
	private const string LockAnswersActionName		= "Lock Group";
	private const string LockAnswersActionDesc		= "Description for the <b>Lock Group</b> action.";
	private const string ResetTextActionName		= "Reset Text";
	private const string ResetTextActionDesc		= "Description for the <b>Reset Text</b> action.";
	#endregion

	#region Properties Names
	private const string AnswerOptionsPropertyName	= "Answer Options";
	private const string AnswerOptionsPropertyDesc	= "Description for the <b>Answer Options</b> property.";
    private const string QuizTypePropertyName		= "Quiz Type";
    private const string QuizTypePropertyDesc		= "Description for the <b>Quiz Type</b> property.";
	private const string QuestionTextPropertyName	= "Question Text";
	private const string QuestionTextPropertyDesc	= "Description for the <b>Question Text</b> property.";
	private const string FontSizePropertyName		= "Font Size";
	private const string FontSizePropertyDesc		= "Description for the <b>Font Size</b> property.";
	private const string FontColorPropertyName		= "Font Color";
	private const string FontColorPropertyDesc		= "Description for the <b>Font Color</b> property.";
	private const string TextFontPropertyName		= "Text Font";
	private const string TextFontPropertyDesc		= "Description for the <b>Text Font</b> property.";
	private const string CanvasSizePropertyName		= "Canvas Size";
	private const string CanvasSizePropertyDesc		= "Description for the <b>Canvas Size</b> property.";
	private const string InputFieldSizePropertyName	= "Input Field Size";
	private const string InputFieldSizePropertyDesc	= "Description for the <b>Input Field Size</b> property.";
	#endregion

	[SuperTriggerProperty(AnswerOptionsPropertyName,AnswerOptionsPropertyDesc)]
	public List<QuestionAnswer> AnswerOptions {
		get {
			if (_answerOptions == null)
            {
                _answerOptions = new List<QuestionAnswer>();
            }
			return _answerOptions;
		}
	}
	
	[SuperTriggerProperty(QuizTypePropertyName,QuizTypePropertyDesc)]
	public WrittenQuestionComponent.AnswerType QuizType {
		get { return _quizType; }
		set { _quizType = value; }
	}
	
	[SuperTriggerProperty(QuestionTextPropertyName,QuestionTextPropertyDesc)]
	public string QuestionText {
		get { return questionText.text; }
        set { questionText.text = value; }
	}
	
	[SuperTriggerProperty(FontSizePropertyName,FontSizePropertyDesc)]
	public int FontSize {
		get { return questionText.fontSize; }
		set {
			questionText.fontSize = value;
			// The placeholder and the typed text follow the question font size, so all three stay
			// the same size.
			userInput.placeholder.GetComponent<Text>().fontSize = value;
			userInput.textComponent.GetComponent<Text>().fontSize = value;
		}
	}
	
	[SuperTriggerProperty(FontColorPropertyName,FontColorPropertyDesc)]
	public Color FontColor {
		get { return questionText.color; }
		set
		{
			questionText.color = value;
			userInput.textComponent.color = value;
		}
	}
	
	[SuperTriggerProperty(TextFontPropertyName,TextFontPropertyDesc)]
	public Font TextFont {
		get { return questionText.font; }
		set
		{
			questionText.font = value;
			userInput.textComponent.font = value;
			userInput.placeholder.GetComponent<Text>().font = value;
		}
	}
	
	[SuperTriggerProperty(CanvasSizePropertyName,CanvasSizePropertyDesc)]
	public Vector2 CanvasSize {
		get { return myCanvas.GetComponent<RectTransform>().rect.size; }
		set {
			myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value.x);
			myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value.y);
		}
	}

	[SuperTriggerProperty(InputFieldSizePropertyName, InputFieldSizePropertyDesc)]
	public Vector2 InputFieldSize {
		get { return userInput.GetComponent<RectTransform>().rect.size; }
		set {
			userInput.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,value.x);
			userInput.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,value.y);
		}
	}

	public Vector2 FeedbackImageSize
	{
		get { return ACImage.rectTransform.sizeDelta; }
		set { ACImage.rectTransform.sizeDelta = value; }
	}
	
	public Vector2 FeedbackImagePosition
	{
		get { return ACImage.rectTransform.localPosition; }
		set { ACImage.rectTransform.localPosition = value; }
	}

	public Vector2		ACButtonSize
    {
		get	{ return	ACButton.GetComponent<RectTransform>().sizeDelta; }
		set { ACButton.GetComponent<RectTransform>().sizeDelta = value;	}
	}
	
	public Vector2 ACButtonPosition
	{
		get { return ACButton.GetComponent<RectTransform>().localPosition;  }
		set { ACButton.GetComponent<RectTransform>().localPosition = value; }
	}

	[SerializeField] private Sprite _pressed;
    public Sprite ACButtonPressedSprite
    {
		get { return _pressed; }
		set
		{
			// SpriteState is a struct, so it is copied, changed and assigned back. Changing
			// ACButton.spriteState.pressedSprite in place would not compile.
			var _temp = ACButton.spriteState;
			_temp.pressedSprite = value;
			ACButton.spriteState = _temp;
			_pressed = value;
		}
	}

	[SerializeField] private Sprite _unpressed;
    public Sprite ACButtonUnpressedSprite
    {
        get { return _unpressed; }
		set
		{
			_unpressed = value;
			ACButton.GetComponent<Image>().sprite = value;
		}
	}
	
	public string ACButtonText {
		get { return ACButton.GetComponentInChildren<Text>().text; }
        set { ACButton.GetComponentInChildren<Text>().text = value; }
	}

	public float ScoreWeight = 1;
    
    public void Start()
    {
		ACImage.gameObject.SetActive(false);
		ACButton.gameObject.SetActive(true);
        userInput.textComponent.color = normalTextColor;

		//Creates default Event System if there is none in the current scene...e.g when this component is instantiated for the first time
		if(FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
		{
			GameObject gObj = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
			gObj.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
			gObj.AddComponent<UnityEngine.EventSystems.TouchInputModule>();
		}
		
		// The canvas needs the camera currently in use so that UI events reach it.
		myCanvas.worldCamera = AppController.mainCameraInUse;

		// groupId must be resolved before LoadAnswers, because the saved answers are looked up by
		// group name. Questions without a group share the "default" group.
		groupId		 = "default";
		myGroup      = QuizGroupsManager.instance.GetQuizGroup(this.guid);
		if (myGroup == null) { groupId	= "default"; }
		else
		{
			groupId  = myGroup.id;
			myGroup.GetGroupInfoFromXML();
		}

		//If there is already a saved xml with the answer, those are loaded...
		LoadAnswers();
		// The listeners are added after LoadAnswers, so putting the saved text into the field does
		// not run DuringEdit.
		userInput.onEndEdit.AddListener(AfterEdit);
		userInput.onValueChanged.AddListener(DuringEdit);//so that we can remove the red font color after the user erased the wrong answer and wants to write it again

		// AutoCorrectAnswer stays null when there are no answer options, and ShowAnswer then
		// writes null into the field.
		if (AnswerOptions.Count > 0) AutoCorrectAnswer = AnswerOptions[0].correctAnswer;//the first answer option is used as the template answer

    }
    
	/// <summary>
	/// Any edit resets the text to the normal colour, which clears the wrong-answer colour set by
	/// DoShowFeedback, and makes the field's text the user's answer again.
	/// </summary>
	public void DuringEdit(string UselessString)
	{
		userInput.textComponent.color = normalTextColor;
		showingCorrectAnswer = false;
	}
	
	public void AfterEdit(string uselessString = "")//Raises proper events when the user press Enter and writes the answer
    {
		UnifyDebugger.Log("WrittenQuestion: after edit");
		// An empty field raises no event and saves nothing, so clearing the text does not record a
		// wrong answer.
		if ( string.IsNullOrEmpty(userInput.text) )
        {
            UnifyDebugger.Log("No answer");
            return;
        }
		this.RaiseEvent(WrittenQuestionComponent.evAnyAnswer);
		this.RaiseEvent(this.anyAnswerInvoker);
        if (this.IsAnswerCorrect())
        {
			state = QuizComponent.QuizState.CORRECT;
            this.RaiseEvent(WrittenQuestionComponent.evAnswerCorrect);
            this.RaiseEvent(this.answerCorrectInvoker);
        }
        else
        {
			state = QuizComponent.QuizState.INCORRECT;
            this.RaiseEvent(WrittenQuestionComponent.evAnswerWrong);
            this.RaiseEvent(this.answerWrongInvoker);
        }

		// The answer is saved before the completion check, because isGroupComplete counts saved
		// entries in the file.
		this.SaveAnswers();
		this.isGroupComplete();
		if (lockAfterAnswer) { this.LockQuiz(); }
	}

	/// <summary>
	/// A group counts as complete only when the saved file holds one Quiz or Question entry for
	/// every member of the group, so unanswered members hold back completion even if all answered
	/// ones are right. Without a group it returns ValidateUserAnswers() and reads no file.
	/// </summary>
	public bool isGroupComplete()//Returns yes or no whether or not the question group this question belongs to is complete. If so: it also raises proper event...this will also raise individual events for each question in the group if the group is complete
	{
		UnifyDebugger.Log("_____________IsGroupComplete");
		if (myGroup == null) { UnifyDebugger.Log("Question has no group"); return ValidateUserAnswers(); }
		
		if (!File.Exists(this.answersXML)) { return false; }
		XmlDocument doc = new XmlDocument { XmlResolver = null };
		doc.Load(this.answersXML);
		
		// Counts saved entries of quizzes and questions, not correct ones, so a wrong answer still
		// counts toward completion.
		XmlNodeList groupList = doc.SelectNodes("/Questions/Group[@name=\"" + groupId + "\"]/*");
		if (groupList == null) { return false; }
		
		UnifyDebugger.Log(groupList.Count + " - " + myGroup.GetQuizCount());
		// Every active question in the group gets the Completed event, not only the one that was
		// just answered.
		if (groupList.Count == myGroup.GetQuizCount())
		{
			myGroup.groupTimestamp = System.DateTime.Now;
			UnifyDebugger.Log ("Raising Event Group Complete");
            foreach (var quiz in myGroup.GetGroupActiveQuestions())
            {
                quiz.RaiseGroupEventCompleted();
            }
            foreach (var quiz in myGroup.GetGroupActiveQuizes())
            {
                quiz.RaiseGroupEventCompleted();
            }
			// With autoCompleteGroup on, the group is scored and locked at once, without raising
			// Completed again; the quizzes raise their outcome events only before the lock, and the
			// SaveAnswers call below writes it.
			if (autoCompleteGroup)
			{
				UnifyDebugger.Log("________AutoComplete is ON!");
				this.CalculateGroupScore();
				myGroup.LockQuizes();
			}
			this.SaveAnswers();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Each question whose saved Results text equals "True", and each quiz whose Results hold no
	/// "0", adds its weight from QuizesInfo, and
	/// the sum is divided by the group's total weight. Example: weights 1, 2 and 1 (total 4) with
	/// the first two correct gives 3/4 = 0.75, which passes a pass mark of 0.7. Questions whose
	/// guid is not in QuizesInfo add nothing.
	/// </summary>
	public float CalculateGroupScore()//Returns the score of this component if it has no group, otherwise the score of its group...this function also raises the proper group events
	{
		if (myGroup == null)
		{
			// Without a group, no file is read and no group events are raised. The score is this
			// question's ScoreWeight or 0.
			return (IsAnswerCorrect())? ScoreWeight : 0;
		}

		XmlDocument doc = new XmlDocument { XmlResolver = null };
		doc.Load(this.answersXML);
		
		float	results = 0;
		XmlNode groupNode = doc.SelectSingleNode ("/Questions/Group[@name=\"" + groupId + "\"]");

		XmlNodeList quizList = groupNode.SelectNodes ("./Quiz | ./Question");
		foreach (XmlNode quiz in quizList)
		{
			string	currentQuestionGuid = quiz.Attributes.GetNamedItem("guid").Value;
			// A Question entry is right when its Results match the text written by
			// CorrectAnswersString, where ""+true gives "True", a Quiz entry by the quiz's own rule.
			if(QuizComponent.IsEntryRight(quiz) && myGroup.QuizesInfo.ContainsKey(currentQuestionGuid))
			{
				results += myGroup.QuizesInfo[currentQuestionGuid];
			}
		}
		
		var groupScore = results/myGroup.GetTotalWeight();
		UnifyDebugger.Log("GroupScore: " + groupScore);
		if (myGroup != null) { myGroup.CurrentScore = groupScore; }
		// Aced is tested first, so a full score raises only the Aced events and never Passed as
		// well. Approximately absorbs float rounding in sums such as 0.1 + 0.2 + 0.7.
		if (Mathf.Approximately(groupScore, 1))
		{
			UnifyDebugger.Log ("Aced");
			myGroup.state = QuizGroup.GroupState.ACED;
            foreach (var quiz in myGroup.GetGroupActiveQuestions())
            {
                quiz.RaiseGroupEventAced();
            }
            foreach (var quiz in myGroup.GetGroupActiveQuizes())
            {
                quiz.RaiseGroupEventAced();
            }
		}
		else if( groupScore >= myGroup.PassingScore)
		{
			UnifyDebugger.Log ("Passed");
			myGroup.state = QuizGroup.GroupState.PASSED;
            foreach (var quiz in myGroup.GetGroupActiveQuestions())
            {
                quiz.RaiseGroupEventPassed();
            }
            foreach (var quiz in myGroup.GetGroupActiveQuizes())
            {
                quiz.RaiseGroupEventPassed();
            }
        }
		else
		{
            UnifyDebugger.Log("Failed");
			myGroup.state = QuizGroup.GroupState.FAILED;
            foreach (var quiz in myGroup.GetGroupActiveQuestions())
            {
                quiz.RaiseGroupEventFailed();
            }
            foreach (var quiz in myGroup.GetGroupActiveQuizes())
            {
                quiz.RaiseGroupEventFailed();
            }
        }
		return groupScore;
	}

   	public void AddAnswer( QuestionAnswer newAnswer )
    {
        AnswerOptions.Add(newAnswer);
    }

	bool ValidateUserAnswers()
	{
		return true;
	}

	public void RaiseGroupEventAced()
	{
		this.RaiseEvent(WrittenQuestionComponent.evGroupAced);
		this.RaiseEvent(this.groupAcedInvoker);
	}

	public void RaiseGroupEventPassed()
	{
		this.RaiseEvent(WrittenQuestionComponent.evGroupPassed);
		this.RaiseEvent(this.groupPassedInvoker);
	}
	
	public void RaiseGroupEventFailed()
	{
		this.RaiseEvent(WrittenQuestionComponent.evGroupFailed);
		this.RaiseEvent(this.groupFailedInvoker);
	}
	
	public void RaiseGroupEventCompleted()
	{
		this.RaiseEvent(WrittenQuestionComponent.evGroupComplete);
		this.RaiseEvent(this.groupCompletedInvoker);
	}

	[SuperTriggerAction(LockAnswersActionName, LockAnswersActionDesc)]
	public void LockAnswers()//locks the answers of the current question and raises appropriate events. The user won't be able to change the answers after doing this. When the question has a group, the whole group's answers are locked
	{
		if (myGroup != null)
		{
			myGroup.groupTimestamp = System.DateTime.Now;
			this.RaiseGroupEventCompleted();
			myGroup.LockQuizes();
		}
		else
		{
			this.LockQuiz ();
		}
		// The score is computed before saving, so group state and events reflect the answers at
		// the moment of locking.
		CalculateGroupScore();
		SaveAnswers();
	}
	
	[SuperTriggerAction(ResetTextActionName, ResetTextActionDesc)]
	public void ResetText()
	{
		userInput.text = string.Empty;
	}

	[SuperTriggerAction(LockQuizActionName,LockQuizActionDesc)]
    public void LockQuiz()//locks only the input field of the question and does not touch other components of the group...useful for lock-on-answer kind of questions. After the answer is locked, the user won't be able to change the answer. Shows the feedback if enabled
    {
		userInput.interactable = false;

		if (ShowFeedback)
		{
			DoShowFeedback();
		}

	}

	public void UnlockQuiz()//allows the user to edit/write answer again for the current question only, not the whole group
	{
		userInput.interactable = true;
	}

	public void DoShowFeedback()//Shows the feedback image (tick or cross)
	{
		if (IsAnswerCorrect())
		{
			ACImage.sprite = ACRight;
		}
		else
		{
			// The wrong colour lasts only until the next edit, when DuringEdit restores the normal
			// colour.
			userInput.textComponent.color = wrongTextColor;
			ACImage.sprite = ACWrong;
			if (ShowCorrect) 
			{
				ShowAnswer();
				autoCorrected = true;
			}
		}
		ACImage.gameObject.SetActive (true);
	}

	public void ShowAnswer()//shows the correct answer
	{
		// The user's text is kept before it is overwritten, so HideAnswer can put it back and the
		// score and the save still read it. Calling this again while it shows keeps that text.
		if (!showingCorrectAnswer) UserAnswer = userInput.text;
		userInput.text = AutoCorrectAnswer;
		showingCorrectAnswer = true;
		userInput.textComponent.color = normalTextColor;

		ACButton.GetComponent<Image>().sprite = _pressed;
	}
	
	public void HideAnswer()//shows the wrong answer previously given by the user
	{
		userInput.text = UserAnswer;
		userInput.textComponent.color = wrongTextColor;

		ACButton.GetComponent<Image>().sprite = _unpressed;
	}

	//Switches between showing the correct answer and the user's answer
	bool autoCorrected;
	public void ToggleAutoCorrect()
	{
		if (autoCorrected)
		{
			HideAnswer();
		}
		else
		{
			ShowAnswer();
		}
		autoCorrected = !autoCorrected;
	}
	
	[SuperTriggerAction(SaveAnswersActionName, SaveAnswersActionDesc)]
    public void SaveAnswers()//Saves the user input into the answers.xml file as the current answer for this question in this group, together with its result, template answer and difficulty
    {
		XmlDocument saveDoc = new XmlDocument { XmlResolver = null };
		
		XmlNode questions, group, quiz, answerNode, correctNode, templateNode, difficultyNode;
		XmlAttribute pkgProp, nameProp, lockedProp, guidProp, idProp, stateProp;
		if (File.Exists (this.answersXML)) 
		{
			saveDoc.Load (this.answersXML);
			
			// In a player build this reads AppController.CurrentPackage without a null check,
			// while notebookPrefix falls back to "Editor" when there is no package.
			if (!Application.isEditor) { questions = saveDoc.SelectSingleNode("Questions[@pkg=\"" + AppController.CurrentPackage.data.prefix + "\"]"); }
			else { questions = saveDoc.SelectSingleNode(("Questions")); }
			if (questions == null)
			{
				// This appends a second root when the file has a Questions root for another
				// package. XmlDocument rejects a second document element, so this throws.
				questions = saveDoc.CreateElement ("Questions");
				pkgProp = saveDoc.CreateAttribute ("pkg"); 	  		   pkgProp.Value = AppController.CurrentPackage.data.prefix;	questions.Attributes.Append (pkgProp);
				saveDoc.AppendChild (questions);
			}
			
			group = questions.SelectSingleNode ("Group[@name=\"" + groupId + "\"]");
			if (group == null)
			{
				group = saveDoc.CreateElement ("Group");
				nameProp = saveDoc.CreateAttribute ("name");   		   nameProp.Value = groupId;		group.Attributes.Append (nameProp);
				lockedProp = saveDoc.CreateAttribute ("locked");
				if (myGroup == null) { lockedProp.Value = false.ToString();	}
				else { lockedProp.Value = myGroup.locked.ToString();	 }
				group.Attributes.Append (lockedProp);
				questions.AppendChild (group);
			}
			else
			{
				// An existing group keeps its node, but its name and locked attributes are
				// rewritten on every save. The cast result is assumed present; a group node
				// without a locked attribute would throw here.
				nameProp = (XmlAttribute)group.Attributes.GetNamedItem("name");		 nameProp.Value = groupId;
				lockedProp = (XmlAttribute)group.Attributes.GetNamedItem("locked");
				if (myGroup == null) { lockedProp.Value = false.ToString();	}
				else { lockedProp.Value = myGroup.locked.ToString();	 }
			}
			
			quiz = group.SelectSingleNode ("Question[@guid=\"" + guid.ToString() + "\"]");
			if (quiz == null)
			{
				quiz = saveDoc.CreateElement ("Question");
				guidProp = saveDoc.CreateAttribute ("guid"); idProp = saveDoc.CreateAttribute ("id"); stateProp = saveDoc.CreateAttribute ("state");
				guidProp.Value = guid; idProp.Value = identifier; stateProp.Value = state.ToString();
				quiz.Attributes.Append (guidProp); quiz.Attributes.Append (idProp); quiz.Attributes.Append (stateProp);
				group.AppendChild (quiz);
				
				answerNode = saveDoc.CreateElement ("Answers");		  answerNode.InnerText = this.GivenAnswersString() ;		quiz.AppendChild (answerNode);
				correctNode = saveDoc.CreateElement ("Results");	  correctNode.InnerText = this.CorrectAnswersString();		quiz.AppendChild (correctNode);
				templateNode = saveDoc.CreateElement ("Template");    templateNode.InnerText = this.AnswerOptions[0].correctAnswer;	quiz.AppendChild (templateNode);
				difficultyNode = saveDoc.CreateElement("Difficulty"); difficultyNode.InnerText = this.Difficulty.ToString();	quiz.AppendChild(difficultyNode);
			}
			else
			{
				// Older entries may lack id or state, so these attributes are added when missing
				// rather than assumed.
				idProp = (XmlAttribute)quiz.Attributes.GetNamedItem("id");
				if (idProp == null) { idProp = saveDoc.CreateAttribute ("id"); quiz.Attributes.Append (idProp); }		idProp.Value = identifier;

				stateProp = (XmlAttribute)quiz.Attributes.GetNamedItem("state");
				if (stateProp == null) { stateProp = saveDoc.CreateAttribute ("state"); quiz.Attributes.Append (stateProp); }		stateProp.Value = state.ToString();

				answerNode = quiz.SelectSingleNode("./Answers");	
				if (answerNode == null)  { answerNode = saveDoc.CreateElement("Answers"); quiz.AppendChild(answerNode); }
				answerNode.InnerText = this.GivenAnswersString();
				
				correctNode = quiz.SelectSingleNode ("./Results"); 
				if (correctNode == null)  { correctNode = saveDoc.CreateElement ("Results"); quiz.AppendChild (correctNode);}
				correctNode.InnerText = this.CorrectAnswersString();
				
				templateNode = quiz.SelectSingleNode ("./Template");
				if (templateNode == null)  { templateNode = saveDoc.CreateElement ("Template"); quiz.AppendChild (templateNode); }
				templateNode.InnerText = this.AnswerOptions [0].correctAnswer;

				difficultyNode = quiz.SelectSingleNode("./Difficulty");
				if (difficultyNode == null) { difficultyNode = saveDoc.CreateElement("Difficulty"); quiz.AppendChild(difficultyNode); }
				difficultyNode.InnerText = this.Difficulty.ToString();
			}
		}
		else
		{
			// The folder is created only when the file is missing, which is the first save for
			// this package.
			if (!Directory.Exists (this.componentPersistentFolder)) { Directory.CreateDirectory (this.componentPersistentFolder); }
			
			questions = saveDoc.CreateElement ("Questions");
			pkgProp = saveDoc.CreateAttribute ("pkg"); pkgProp.Value = notebookPrefix; questions.Attributes.Append (pkgProp);
			saveDoc.AppendChild (questions);

			UnifyDebugger.Log(groupId);
			group = saveDoc.CreateElement ("Group");
			nameProp = saveDoc.CreateAttribute ("name"); nameProp.Value = groupId; group.Attributes.Append (nameProp);
			lockedProp = saveDoc.CreateAttribute ("locked");
			if (myGroup == null) { lockedProp.Value = false.ToString();	}
			else { lockedProp.Value = myGroup.locked.ToString(); }
			group.Attributes.Append (lockedProp);
			questions.AppendChild (group);
			
			quiz = saveDoc.CreateElement ("Question");
			guidProp = saveDoc.CreateAttribute ("guid"); idProp = saveDoc.CreateAttribute ("id"); stateProp = saveDoc.CreateAttribute ("state");
			guidProp.Value = guid; idProp.Value = identifier; stateProp.Value = state.ToString();
			quiz.Attributes.Append (guidProp); quiz.Attributes.Append (idProp); quiz.Attributes.Append (stateProp);
			group.AppendChild (quiz);
			
			answerNode = saveDoc.CreateElement ("Answers"); 	answerNode.InnerText = this.GivenAnswersString();		quiz.AppendChild (answerNode);
			correctNode = saveDoc.CreateElement ("Results");	correctNode.InnerText = this.CorrectAnswersString();	quiz.AppendChild (correctNode);
			templateNode = saveDoc.CreateElement ("Template"); templateNode.InnerText = this.AnswerOptions [0].correctAnswer; quiz.AppendChild (templateNode);
			difficultyNode = saveDoc.CreateElement("Difficulty"); difficultyNode.InnerText = this.Difficulty.ToString(); quiz.AppendChild(difficultyNode);
			
		}
		saveDoc.Save (this.answersXML);
		UnifyDebugger.Log ("Answers saved to: " + answersXML);
	}
	
	[SuperTriggerAction(EraseAnswersActionName, EraseAnswersActionDesc)]
    public void EraseAnswer()//erases an answer. Useful if you want to erase the user's answer so that they can write it over again
    {
		if (File.Exists (this.answersXML)) 
		{
			XmlDocument doc = new XmlDocument { XmlResolver = null };
			doc.Load (answersXML);
			// The descendant path finds the question by guid in any group. Only the first match is
			// removed.
			XmlNode quiz = doc.SelectSingleNode ("/Questions//Group/Question[@guid=\"" + guid.ToString () + "\"]");
			if (quiz != null)
			{
				quiz.ParentNode.RemoveChild (quiz);
				doc.Save (answersXML);
			}
			
			// The field is cleared even when no saved entry existed. It is unlocked only for
			// lock-after-answer questions.
			userInput.text = string.Empty;
			if (lockAfterAnswer)
			{
				this.UnlockQuiz();
			}
			
		}
    }
	
	public void LoadAnswers()//loads the current answers inside the answers.xml file for this questions, if previously saved answer exist for this question in this specific group
    {
		if (File.Exists (this.answersXML)) 
		{
			XmlDocument doc = new XmlDocument { XmlResolver = null };
			doc.Load (this.answersXML);
			UnifyDebugger.Log (groupId);
			// A missing group leaves the field untouched, and its locked flag is not applied.
			XmlNode    group = doc.SelectSingleNode    ("/Questions/Group[@name=\"" + groupId + "\"]");
			if (group == null) { UnifyDebugger.Log("Quiz group not found."); return; }
			XmlNode    quiz  = group.SelectSingleNode  ("./Question[@guid=\"" + guid.ToString() + "\"]");

			if (quiz != null) 
			{
				XmlNode answerNode = quiz.SelectSingleNode	("./Answers");			if (answerNode != null) { this.ParseAnswerString (answerNode.InnerText); }
				XmlNode stateNode  = quiz.Attributes.GetNamedItem("state");		if (stateNode != null) { state = (QuizComponent.QuizState)Enum.Parse(typeof(QuizComponent.QuizState), stateNode.Value); }
				if (lockAfterAnswer && state != QuizComponent.QuizState.UNANSWERED) { LockQuiz(); }
			}
			XmlNode locked = group.Attributes.GetNamedItem ("locked");
			
			if(myGroup != null && locked!=null)
			{
				// bool.Parse accepts the "True" and "False" written by SaveAnswers. Any other
				// value throws.
				myGroup.locked = bool.Parse(locked.Value);
				if(myGroup.locked)
				{
				    // The lock is applied after the saved text is restored, so a locked question
				    // shows its recorded answer.
				    LockQuiz();
				}
			}
			
		}
    }
// Getter for Answers
  	public string GivenAnswersString ()//Returns a string of current user's answers, so that we can save it as an xml, etc
	{
        return showingCorrectAnswer ? UserAnswer : this.userInput.text;
	}
	
	public void ParseAnswerString (string answer)//Parses a string of user answers that we save as xml, etc. and changes the proper fields or variables. Somehow the opposite of GivenAnswersString
	{
		
		this.userInput.text = answer;
	}
	


	/// <summary>
	/// Returns "True" when any option accepts the text, otherwise "False". This is the text that
	/// CalculateGroupScore compares.
	/// </summary>
	public string CorrectAnswersString ()//For specific implementation of Written Question: returns a string that indicates whether or not the current user's answers in this question is correct. This is useful to later read from the xml file and calculate the scores of an entire group, etc...		
	{	
		for (int i = 0; i < AnswerOptions.Count; i++)
        {
			if (AnswerOptions[i].CheckAnswer(GivenAnswersString(), this.QuizType)) { return ""+true; }
		}
		return ""+false;
	}
	
	public bool IsAnswerCorrect()//Additional implementation of written question to determine whether or not the user's answer is correct...	
	{	
		// One matching option is enough. With no options the answer is always wrong.
		for (int i = 0; i < AnswerOptions.Count; i++)
		{
			if (AnswerOptions[i].CheckAnswer(GivenAnswersString(), this.QuizType)) { return true; }
		}
		return false;
	}

	public override string	name {
		get { return "Written Question"; }
	}

	public override	Dictionary<string, System.Action>	actionsList	{
		get {
			// The merged list is built once and cached, so entries added to the base list later do
			// not appear here. Add throws if a name already exists in the base list.
			if (_actionsList == null)
			{
				Dictionary<string, System.Action> temp = new Dictionary<string, System.Action>(base.actionsList);
				temp.Add(LockQuizActionName,		LockQuiz			);
				temp.Add(LockAnswersActionName,		LockAnswers			);
                temp.Add(ResetTextActionName,		ResetText			);
				_actionsList = temp;
			}
			return (_actionsList);
		}
	}

	public override Dictionary<string, System.EventHandler<System.EventArgs>>	eventsList
	{
		get
		{
			if (_eventsList == null)
			{
				Dictionary<string, System.EventHandler<System.EventArgs>> temp = new Dictionary<string, System.EventHandler<System.EventArgs>>(base.eventsList);
				// Entries are only names with null handlers; the events are raised by name through
				// RaiseEvent.
				temp.Add(evGroupComplete,	null);
				temp.Add(evAnswerCorrect,	null);
				temp.Add(evAnswerWrong,		null);
				temp.Add(evAnyAnswer,		null);
				temp.Add(evGroupAced,		null);
				temp.Add(evGroupPassed,		null);
				temp.Add(evGroupFailed,		null);
                temp.Add(evAutoCorrected,   null);

				_eventsList = temp;
			}
			return (_eventsList);
		}
	}

	public override BoxCollider GetMainCollider()
	{
		return null;
	}

	public override	Vector2	GetMainSize()
	{
		return myCanvas.GetComponent<RectTransform>().rect.size;
	}

	public override void	OnRevert()
	{}

	public override void	OnCluster()
	{}

    public override void    OnInstantiate()
    {
        base.OnInstantiate();
    }
	
	protected override void	HideColliders_Child()
	{

	}
	
	protected override void HideMeshes()
	{
	}

	public override void UpdateCollider()
	{}
	private string notebookPrefix
	{
		// Without a current package, data goes under the "Editor" prefix, so editor answers are
		// kept apart from package answers.
		get { return ((AppController.CurrentPackage == null)? "Editor" : AppController.CurrentPackage.data.prefix); }
	}
	private string componentPersistentFolder
	{
		get { return (Application.persistentDataPath + "/UserData/" + notebookPrefix + "/QuizesAndQuestions/"); }
	}


	
	private string answersXML
	{
		get { return (this.componentPersistentFolder + "answers.xml"); }
	}
}
