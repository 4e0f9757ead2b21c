/*
 * Makes an exercise component a small state machine that triggers drive through named actions and
 * listen to through named events. ExerciseAttributes holds the designer's settings for one
 * exercise and ExerciseStatus holds its progress. Each change made through a status setter calls
 * OnChangeStatus, which saves the component through ActivityController.SaveStatus, so progress is
 * stored as it changes as well as on disable and quit. Actions load the activity controller to
 * honour the activity and exercise locks, update the status, and then recompute activity-wide
 * outcomes (all answered, all committed, passed, aced, failed) and raise the matching events.
 * Commit also raises the exercise committed event itself. OnEnable needs attributes already set,
 * since it reads attributes and status back from the controller and subscribes to page changes.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Xml;
using System.Linq;
//
// Use this to do something when a Trigger calls an action
//
//Have one ... one ... only one OnEnable ... OnDisable
public class ExerciseBehaviour : BaseBehaviour
{
    //
    // Action String name must be unique
    //
    const string actionChecksToRaiseEventsName = "Check to Raise Events";
    const string actionChecksToRaiseEventsDesc = "Description for the <b>" + actionChecksToRaiseEventsName + "</b> action.";
    /// <summary>
    /// Every action has a Name constant and a Desc built from it with bold markup. The Name is both
    /// the actionsList key and the first argument of the method's SuperTriggerAction attribute, so
    /// the two change together.
    /// </summary>
    const string actionAnswernNoneName = "Answer None";
    const string actionAnswernNoneDesc = "Description for the <b>" + actionAnswernNoneName + "</b> action.";
    const string actionUnAnswerName = "Unanswer";
    const string actionUnAnswerDesc = "Description for the <b>" + actionUnAnswerName + "</b> action.";
    const string actionAnswerRightName = "Answer Right";
    const string actionAnswerRightDesc = "Description for the <b>" + actionAnswerRightName + "</b> action.";
    const string actionAnswerWrongName = "Answer Wrong";
    const string actionAnswerWrongDesc = "Description for the <b>" + actionAnswerWrongName + "</b> action.";

    const string actionLockExerciseName = "Lock Exercise";
    const string actionLockExerciseDesc = "Description for the <b>" + actionLockExerciseName + "</b> action.";
    const string actionResetExerciseName = "Reset Exercise";
    const string actionResetExerciseDesc = "Description for the <b>" + actionResetExerciseName + "</b> action.";
    const string actionUnLockExerciseName = "Unlock Exercise";
    const string actionUnLockExerciseDesc = "Description for the <b>" + actionUnLockExerciseName + "</b> action.";
    /// <summary>
    /// Besides labelling the Commit action, this exact text is what FindIfConfirmActionIsSet
    /// searches for: in TriggerBehaviour targets_AK lists and in SuperTriggerBehaviour action keys.
    /// Renaming it changes what that search finds.
    /// </summary>
    const string actionCommitName = "Commit";
    const string actionCommitDesc = "Description for the <b>" + actionCommitName + "</b> action.";
    const string actionUnCommitName = "Uncommit";
    const string actionUnCommitDesc = "Description for the <b>" + actionUnCommitName + "</b> action.";

    /// <summary>
    /// These three actions work on the whole activity named by attributes.activity, so any exercise
    /// in that activity can be the one that runs them.
    /// </summary>
    const string actionResetActivityName = "Reset Activity";
    const string actionResetActivityDesc = "Description for the <b>" + actionResetActivityName + "</b> action.";
    const string actionLockActivityName = "Lock Activity";
    const string actionLockActivityDesc = "Description for the <b>" + actionLockActivityName + "</b> action.";
    const string actionCommitActivityName = "Commit Activity";
    const string actionCommitActivityDesc = "Description for the <b>" + actionCommitActivityName + "</b> action.";
    //
    // Event Strings name must be unique
    //
    const string evActivityPassedName = "Activity Passed";
    /// <summary>
    /// Event names are the keys of eventsList and also the names the Raise methods pass to
    /// RaiseEvent, so a renamed event must stay the same in both.
    /// </summary>
    const string evActivityPassedDesc = "Description for the <b>" + evActivityPassedName + "</b> event.";
    const string evExerciseResetedName = "Exercise Reseted";
    const string evExerciseResetedDesc = "Description for the <b>" + evExerciseResetedName + "</b> event.";
    const string evActivityAcedName = "Activity Aced";
    const string evActivityAcedDesc = "Description for the <b>" + evActivityAcedName + "</b> event.";
    const string evActivityFailedName = "Activity Failed";
    const string evActivityFailedDesc = "Description for the <b>" + evActivityFailedName + "</b> event.";

    const string evActivityAllExercisesCommittedName = "Activity All Exercises Committed";
    const string evActivityAllExercisesCommittedDesc = "Description for the <b>" + evActivityAllExercisesCommittedName + "</b> event.";
    const string evActivityCommittedName = "Activity Committed";
    const string evActivityCommittedDesc = "Description for the <b>" + evActivityCommittedName + "</b> event.";
    const string evActivityAllExercisesAnsweredName = "Activity All Exercises Answered";
    const string evActivityAllExercisesAnsweredDesc = "Description for the <b>" + evActivityAllExercisesAnsweredName + "</b> event.";

    const string evAnsweredName = "Answered";
    const string evAnsweredDesc = "Description for the <b>" + evAnsweredName + "</b> event.";
    /// <summary>
    /// Designers see Confirmed while the code says Committed. RaiseExerciseCommitEvent raises it,
    /// from Commit when an exercise is committed and from CheckToRaiseEvents when replaying stored
    /// state.
    /// </summary>
    const string evCommittedName = "Exercise Confirmed";
    const string evCommittedDesc = "Description for the <b>" + evCommittedName + "</b> event.";
    /// <summary>
    /// Separate from the plain committed event: OnExerciseCheck raises it when a page opens while
    /// this exercise is already committed.
    /// </summary>
    const string evOnReloadCommittedName = "Exercise On Reload Confirmed";
    const string evOnReloadCommittedDesc = "Description for the <b>" + evOnReloadCommittedName + "</b> event.";
    const string evAnsweredRightName = "Answered Right";
    const string evAnsweredRightDesc = "Description for the <b>" + evAnsweredRightName + "</b> event.";
    const string evAnsweredWrongName = "Answered Wrong";
    const string evAnsweredWrongDesc = "Description for the <b>" + evAnsweredWrongName + "</b> event.";
    const string evAnsweredNoneName = "Answered None";
    const string evAnsweredNoneDesc = "Description for the <b>" + evAnsweredNoneName + "</b> event.";

    //
    // SuperTriggerProperty Strings name must be unique
    //
    const string scorePropertyName = "Activity Score";
    const string scorePropertyDesc = "Description for the <b>" + scorePropertyName + "</b> property.";

    /// <summary>
    /// These names label the getters marked with SuperTriggerProperty below; the activity-level
    /// ones are computed from the activity controller on every read.
    /// </summary>
    const string ActivityIsLockedPropertyName = "Activity is Locked";
    const string ActivityIsLockedPropertyDesc = "Description for the <b>" + ActivityIsLockedPropertyName + "</b> property.";

    const string totalScorePropertyName = "Activity Total Score";
    const string totalScorePropertyDesc = "Description for the <b>" + scorePropertyName + "</b> property.";
    const string currentStatePropertyName = "Current State";
    const string currentStatePropertyDesc = "Description for the <b>" + currentStatePropertyName + "</b> property.";
    const string IsLockedPropertyName = "Is Locked";
    const string IsLockedPropertyDesc = "Description for the <b>" + IsLockedPropertyName + "</b> property.";
    const string IsCommittedPropertyName = "Is Committed";
    const string IsCommittedPropertyDesc = "Description for the <b>" + IsCommittedPropertyName + "</b> property.";
    const string answeredTimeStampPropertyName = "Answered Time Stamp";
    const string answeredTimeStampPropertyDesc = "Description for the <b>" + answeredTimeStampPropertyName + "</b> property.";
    /// <summary>
    /// Shown as Confirmed Time Stamp; it labels commitedTimeStamp, which Commit fills with
    /// DateTime.UtcNow.
    /// </summary>
    const string commitedTimeStampPropertyName = "Confirmed Time Stamp";
    const string commitedTimeStampPropertyDesc = "Description for the <b>" + commitedTimeStampPropertyName + "</b> property.";

    /// <summary>
    /// Designer configuration for one exercise: its activity, three float weights, and the flags
    /// for locking on answer or commit and for committing automatically. Its setters notify nobody,
    /// unlike ExerciseStatus, so a change is stored only when something calls
    /// ActivityController.SaveAttributes, as OnAdd does.
    /// </summary>
    [Serializable]
    public class ExerciseAttributes
    {
        public string id;
        public string identifier;
        /// <summary>
        /// A new instance always starts in ActivityController.defaultActivityName; id and
        /// identifier are copied unchecked.
        /// </summary>
        public ExerciseAttributes(string Id, string Identifier)
        {
            id = Id;
            identifier = Identifier;
            activity = ActivityController.defaultActivityName;
        }
        [SerializeField]
        private float _weightRight;
        /// <summary>
        /// The equality guard in every setter of this class only avoids redundant writes; no
        /// callback runs and nothing is saved as a side effect.
        /// </summary>
        public float weightRight
        {
            get { return _weightRight; }
            set
            {
                if (_weightRight != value)
                {
                    _weightRight = value;
                }
            }
        }
        [SerializeField]
        private float _weightWrong;
        public float weightWrong
        {
            get { return _weightWrong; }
            set
            {
                if (_weightWrong != value)
                {
                    _weightWrong = value;
                }
            }
        }

        [SerializeField]
        private float _weightUnanswer;
        public float weightUnanswer
        {
            get { return _weightUnanswer; }
            set
            {
                if (_weightUnanswer != value)
                {
                    _weightUnanswer = value;
                }
            }

        }
        [SerializeField]
        private bool _lockOnCommit;
        public bool lockOnCommit
        {
            get { return _lockOnCommit; }
            set
            {
                if (_lockOnCommit != value)
                {
                    _lockOnCommit = value;
                }
            }

        }
        [SerializeField]
        private bool _lockOnAnswer;
        public bool lockOnAnswer
        {
            get { return _lockOnAnswer; }
            set
            {
                if (_lockOnAnswer != value)
                {
                    _lockOnAnswer = value;
                }
            }
        }

        [SerializeField]
        private bool _autoComplete;
        public bool autoComplete
        {
            get { return _autoComplete; }
            set
            {
                if (_autoComplete != value)
                {
                    _autoComplete = value;
                }
            }
        }
        
        [SerializeField]
        private string _activity;
        public string activity
        {
            get { return _activity; }
            set
            {
                if (value != _activity)
                {
                    _activity = value;
                }
            }
        }

        /// <summary>
        /// Convert the object to  a xml node and add to +xml
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public XmlNode toXmlNode(XmlDocument xml)
        {
            // Appends the Attribute element directly to the document, so the document must have no
            // root element yet. XmlDocument allows a single root and throws on a second, which is
            // why ToString passes a fresh one. Each field is turned to text through ToString, so
            // id, identifier and activity must not be null.
            XmlNode xmlStatus = xml.CreateElement("Attribute");
            xml.AppendChild(xmlStatus);

            ActivityXML.AddChild(xml, xmlStatus, "id", id.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "identifier", identifier.ToString());
            // Floats and bools use their default ToString, so the weights follow the current
            // culture's number format and the flags read True or False.
            ActivityXML.AddChild(xml, xmlStatus, "weightRight", weightRight.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "weightWrong", weightWrong.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "weightUnanswer", weightUnanswer.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "lockOnCommit", lockOnCommit.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "lockOnAnswer", lockOnAnswer.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "autoComplete", autoComplete.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "activity", activity.ToString());

            return xmlStatus;
        }
        /// <summary>
        /// Serialize object instance to a xml string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string xmlString = string.Empty;
            // The new document only hosts the element; the result is its OuterXml, one Attribute
            // element with one child per field in the order written above.
            xmlString = toXmlNode(new XmlDocument()).OuterXml;
            return xmlString;
        }
        /// <summary>
        /// Create an instance of the object from  a xml string.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ExerciseBehaviour.ExerciseAttributes FromString(string data)
        {
            // Null or empty text gives null rather than throwing, so callers must check the
            // result; ActivityXML.xmlToAttribute parses anything else.
            if (String.IsNullOrEmpty(data)) return null;
            return ActivityXML.xmlToAttribute(data);
        }
    }

    /// <summary>
    /// UNANSWERED is the first member and so the default, which means a new ExerciseStatus is
    /// unanswered before Reset runs. ANSWEREDNONE is a distinct answer state, set by AnswerNone and
    /// given its own event in CheckToRaiseEvents.
    /// </summary>
    public enum ExerciseState
    {
        UNANSWERED, ANSWEREDRIGHT, ANSWEREDWRONG, ANSWEREDNONE
    }

    /// <summary>
    /// Progress of one exercise. Each public setter writes and then calls OnChangeCallBack with a
    /// short text naming the change, but only when the value really changes. ExerciseBehaviour
    /// wires that callback to OnChangeStatus, so a repeated value costs nothing while a new value
    /// is saved immediately.
    /// </summary>
    [Serializable]
    public class ExerciseStatus
    {
        public string id;
        /// <summary>
        /// Only the callback and id are stored; no property is assigned, so building a status never
        /// saves on its own.
        /// </summary>
        public ExerciseStatus(OnChangeDelegate callback, string Id)
        {
            OnChangeCallBack = callback;
            id = Id;
        }
        [SerializeField]
        private ExerciseState _currentState;
        public ExerciseState currentState
        {
            get { return _currentState; }
            set
            {
                if (_currentState != value)
                {
                    _currentState = value;
                    // The callback runs after the field is written, so the save it triggers
                    // already sees the new value.
                    if (OnChangeCallBack != null)
                        OnChangeCallBack("currentState " + currentState.ToString());
                }
            }
        }

        [SerializeField]
        private bool _isLocked;
        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    if (OnChangeCallBack != null)
                        OnChangeCallBack("_isLocked" + _isLocked.ToString());
                }
            }
        }

        [SerializeField]
        private bool _isCommitted;
        public bool IsCommitted
        {
            get { return _isCommitted; }
            set
            {
                if (_isCommitted != value)
                {
                    _isCommitted = value;
                    if (OnChangeCallBack != null)
                        OnChangeCallBack("_isCommitted" + _isCommitted.ToString());
                }
            }
        }
        /// <summary>
        /// An unset timestamp is the default DateTime, which Reset also writes back; ToXmlNode
        /// formats it with formatTime like any other value.
        /// </summary>
        [SerializeField]
        private DateTime _answeredTimeStamp = new DateTime();
        public DateTime answeredTimeStamp
        {
            get { return _answeredTimeStamp; }
            set
            {
                if (_answeredTimeStamp != value)
                {
                    _answeredTimeStamp = value;
                    if (OnChangeCallBack != null)
                        OnChangeCallBack("_answeredTimeStamp" + answeredTimeStamp.ToString());
                }
            }
        }
        [SerializeField]
        private DateTime _commitedTimeStamp = new DateTime();
        public DateTime commitedTimeStamp
        {
            get { return _commitedTimeStamp; }
            set
            {
                if (_commitedTimeStamp != value)
                {
                    _commitedTimeStamp = value;
                    if (OnChangeCallBack != null)
                        OnChangeCallBack("_commitedTimeStamp=" + _commitedTimeStamp.ToString());
                }
            }
        }
        /// <summary>
        /// XmlIgnore keeps the delegate out of anything XmlSerializer makes from the status; the
        /// callback is wired in code, by the constructor or by OnAdd.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public OnChangeDelegate OnChangeCallBack;
        public delegate void OnChangeDelegate(string arg);
        /// <summary>
        /// Returns the status to unanswered, unlocked and uncommitted with default timestamps.
        /// Writing the backing fields directly avoids five setter callbacks; a single reset
        /// callback follows, so OnChangeStatus saves once. Locks do not stop it. With null, no
        /// reset event is raised, so the status can be cleared without triggers reacting.
        /// </summary>
        public void Reset(ExerciseBehaviour exB)
        {
            // FindExercise is looked up only to build this log text.
            UnifyDebugger.Log("ExerciseStatus reset ex=" + ActivityController.FindExercise(this.id));
            _isLocked = false;
            _isCommitted = false;
            _commitedTimeStamp = new DateTime();
            _answeredTimeStamp = new DateTime();
            _currentState = ExerciseState.UNANSWERED;
            if (OnChangeCallBack != null)
                OnChangeCallBack("reset");

            if (exB != null)
                exB.RaiseExerciseResetedEvent();
        }
        /// <summary>
        /// Convert the object to  a xml node and add to +xml
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public XmlNode ToXmlNode(XmlDocument xml)
        {
            // The same one-root rule as ExerciseAttributes.toXmlNode applies, so pass an empty
            // XmlDocument. The state is written by enum name, and both timestamps use
            // ExerciseBehaviour.formatTime.
            XmlNode xmlStatus = xml.CreateElement("Status");
            xml.AppendChild(xmlStatus);

            ActivityXML.AddChild(xml, xmlStatus, "currentState", currentState.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "IsLocked", IsLocked.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "IsCommitted", IsCommitted.ToString());
            ActivityXML.AddChild(xml, xmlStatus, "answeredTimeStamp", answeredTimeStamp.ToString(ExerciseBehaviour.formatTime));
            ActivityXML.AddChild(xml, xmlStatus, "commitedTimeStamp", commitedTimeStamp.ToString(ExerciseBehaviour.formatTime));

            return xmlStatus;
        }
        /// <summary>
        /// Serialize object instance to a xml string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string xmlString = string.Empty;
            xmlString = ToXmlNode(new XmlDocument()).OuterXml;
            return xmlString;
        }
        /// <summary>
        /// Create an instance of the object from  a xml string.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ExerciseBehaviour.ExerciseStatus FromString(string data)
        {
            // Null or empty text gives null rather than an empty status; ActivityXML.xmlToStatus
            // parses the rest.
            if (String.IsNullOrEmpty(data)) return null;
            return ActivityXML.xmlToStatus(data);
        }
    }  

    /// <summary>
    /// Public, so Unity serializes both with the component. OnEnable uses attributes without a
    /// check, so it must already be set; OnAdd sets it when the component is added.
    /// </summary>
    public ExerciseAttributes attributes;
    public ExerciseStatus status;
    /// <summary>
    /// Shared by all exercises because it is static. The first one enabled while the controller's
    /// file is missing at GetActivitiesPersistentPathXML runs Load(false) and Save and sets this;
    /// the rest skip that pair for the remainder of the run.
    /// </summary>
    public static bool initializedFromResourcesFolder = false;
    /// <summary>
    /// Used by ExerciseStatus.ToXmlNode for both timestamps: HH is the 24-hour clock and fff keeps
    /// milliseconds. It can be changed at run time, and every later timestamp write follows the new
    /// value.
    /// </summary>
    public static string formatTime = "yyyy-MM-dd HH:mm:ss.fff";

    #region Events

    /// <summary>
    /// Private delegates behind the public events below; the accessors only forward add and remove,
    /// and the Raise methods hand these fields to RaiseEvent.
    /// </summary>
    private event EventHandler<EventArgs> InvokerAnswered;
    private event EventHandler<EventArgs> InvokerExerciseReseted;
    private event EventHandler<EventArgs> InvokerCommitted;
    private event EventHandler<EventArgs> InvokerOnReloadCommitted;
    private event EventHandler<EventArgs> InvokerAnsweredRight;
    private event EventHandler<EventArgs> InvokerAnsweredNone;
    private event EventHandler<EventArgs> InvokerAnsweredWrong;
    private event EventHandler<EventArgs> InvokerActivityPassed;
    private event EventHandler<EventArgs> InvokerActivityAced;
    private event EventHandler<EventArgs> InvokerActivityFailed;
    private event EventHandler<EventArgs> InvokerActivityAllExercisesCommitted;
    private event EventHandler<EventArgs> InvokerActivityCommitted;
    private event EventHandler<EventArgs> InvokerActivityAllExercisesAnswered;
    private event EventHandler<EventArgs> InvokerExerciseReload;

    /// <summary>
    /// Each public event carries SuperTriggerEvent with its name and description. Handlers added
    /// through it land on the matching Invoker field that the Raise methods raise.
    /// </summary>
    [SuperTriggerEvent(evCommittedName, evCommittedDesc)]
    public event EventHandler<EventArgs> ExerciseCommittedEvent
    {
        // Must use default Event property annotations
        add
        {
            InvokerCommitted += value;
        }
        remove
        {
            InvokerCommitted -= value;
        }
    }
    [SuperTriggerEvent(evExerciseResetedName, evExerciseResetedDesc)]
    public event EventHandler<EventArgs> ExerciseResetedEvent
    {
        add
        {
            InvokerExerciseReseted += value;
        }
        remove
        {
            InvokerExerciseReseted -= value;
        }
    }
    [SuperTriggerEvent(evOnReloadCommittedName, evOnReloadCommittedDesc)]
    public event EventHandler<EventArgs> ExerciseOnReloadCommittedEvent
    {
        add
        {
            InvokerOnReloadCommitted += value;
        }
        remove
        {
            InvokerOnReloadCommitted -= value;
        }
    }
    [SuperTriggerEvent(evAnsweredName, evAnsweredDesc)]
    public event EventHandler<EventArgs> AnsweredEvent
    {
        // Must use default Event property annotations
        add
        {
            InvokerAnswered += value;
        }
        remove
        {
            InvokerAnswered -= value;
        }
    }
    [SuperTriggerEvent(evAnsweredRightName, evAnsweredRightDesc)]
    public event EventHandler<EventArgs> AnsweredRightEvent
    {
        add
        {
            InvokerAnsweredRight += value;
        }
        remove
        {
            InvokerAnsweredRight -= value;
        }
    }
    [SuperTriggerEvent(evAnsweredWrongName, evAnsweredWrongDesc)]
    public event EventHandler<EventArgs> AnsweredWrongEvent
    {
        add
        {
            InvokerAnsweredWrong += value;
        }
        remove
        {
            InvokerAnsweredWrong -= value;
        }
    }
    [SuperTriggerEvent(evAnsweredNoneName, evAnsweredNoneDesc)]
    public event EventHandler<EventArgs> AnsweredNoneEvent
    {
        add
        {
            InvokerAnsweredNone += value;
        }
        remove
        {
            InvokerAnsweredNone -= value;
        }
    }

    [SuperTriggerEvent(evActivityCommittedName, evActivityCommittedDesc)]
    public event EventHandler<EventArgs> ActivityCommittedEvent
    {
        // Must use default Event property annotations
        add
        {
            InvokerActivityCommitted += value;
        }
        remove
        {
            InvokerActivityCommitted -= value;
        }
    }
    [SuperTriggerEvent(evActivityPassedName, evActivityPassedDesc)]
    public event EventHandler<EventArgs> ActivityPassedEvent
    {
        // Must use default Event property annotations
        add
        {
            InvokerActivityPassed += value;
        }
        remove
        {
            InvokerActivityPassed -= value;
        }
    }
    [SuperTriggerEvent(evActivityAcedName, evActivityAcedDesc)]
    public event EventHandler<EventArgs> ActivityAcedEvent
    {
        add
        {
            InvokerActivityAced += value;
        }
        remove
        {
            InvokerActivityAced -= value;
        }
    }
    [SuperTriggerEvent(evActivityFailedName, evActivityFailedDesc)]
    public event EventHandler<EventArgs> ActivityFailedEvent
    {
        // Must use default Event property annotations
        add
        {
            InvokerActivityFailed += value;
        }
        remove
        {
            InvokerActivityFailed -= value;
        }
    }
    [SuperTriggerEvent(evActivityAllExercisesAnsweredName, evActivityAllExercisesAnsweredDesc)]
    public event EventHandler<EventArgs> ActivityAllExercisesAnsweredEvent
    {
        // Must use default Event property annotations
        add
        {
            InvokerActivityAllExercisesAnswered += value;
        }
        remove
        {
            InvokerActivityAllExercisesAnswered -= value;
        }
    }
    [SuperTriggerEvent(evActivityAllExercisesCommittedName, evActivityAllExercisesCommittedDesc)]
    public event EventHandler<EventArgs> ActivityAllExercisesCommittedEvent
    {
        // Must use default Event property annotations
        add
        {
            InvokerActivityAllExercisesCommitted += value;
        }
        remove
        {
            InvokerActivityAllExercisesCommitted -= value;
        }
    }
    #endregion
    #region Properties

    /// <summary>
    /// Forwards to status, so a new value passes through the status setter and is saved; status
    /// must not be null here.
    /// </summary>
    [SuperTriggerProperty(currentStatePropertyName, currentStatePropertyDesc)]
    public ExerciseState currentState
    {
        //
        // Simple get/set Properties for access
        //
        get
        {
            return status.currentState;
        }
        set
        {
            status.currentState = value;
        }
    }
    /// <summary>
    /// Loads the controller on each read and finds the activity by attributes.activity. It returns
    /// Score as text, or an empty string when no activity has that name, so every read costs a
    /// load.
    /// </summary>
    [SuperTriggerProperty(scorePropertyName, scorePropertyDesc)]
    public string ActvityScore
    {
        get
        {
            ActivityController acCountroller = ActivityController.Load(true);
            Activity Ac = acCountroller.FindActivityIn(attributes.activity);
            {
                if (Ac != null)
                    return Ac.Score.ToString();
                else
                    return string.Empty;
            }

        }
    }

    /// <summary>
    /// Same lookup as ActvityScore but returns rightTotalScore as text, with an empty string for a
    /// missing activity.
    /// </summary>
    [SuperTriggerProperty(totalScorePropertyName,totalScorePropertyDesc)]
    public string ActvityTotalScore
    {
        get
        {
            ActivityController acCountroller = ActivityController.Load(true);
            Activity Ac = acCountroller.FindActivityIn(attributes.activity);
            {
                if (Ac != null)
                    return Ac.rightTotalScore.ToString();
                else
                    return string.Empty;
            }
        }
    }
    /// <summary>
    /// A missing activity is logged and reported as false, so a trigger reading this cannot tell it
    /// from an unlocked activity.
    /// </summary>
    [SuperTriggerProperty(ActivityIsLockedPropertyName, ActivityIsLockedPropertyDesc)]
    public bool activityIsLocked
    {
        get
        {
            ActivityController acCountroller = ActivityController.Load(true);
            Activity Ac = acCountroller.FindActivityIn(attributes.activity);
            if (Ac != null)
                return Ac.isLocked;
            else
            {
                UnifyDebugger.Log("supertrigger property failed to acess islocked activity: activit not found");
                return false;
            }
        }
    }

    /// <summary>
    /// Forwards to status.IsLocked, so setting it saves through the callback; unlike the answer
    /// actions, it does not check the activity lock.
    /// </summary>
    [SuperTriggerProperty(IsLockedPropertyName, IsLockedPropertyDesc)]
    public bool IsLocked
    {
        get { return status.IsLocked; }
        set
        {
            status.IsLocked = value;
        }
    }
    [SuperTriggerProperty(IsCommittedPropertyName, IsCommittedPropertyDesc)]
    public bool IsCommitted
    {
        get { return status.IsCommitted; }
        set
        {
            status.IsCommitted = value;
        }
    }
    /// <summary>
    /// Forwards to status; AnswerRight and AnswerWrong set it with DateTime.UtcNow, so values set
    /// by actions are UTC.
    /// </summary>
    [SuperTriggerProperty(answeredTimeStampPropertyName, answeredTimeStampPropertyDesc)]
    public DateTime answeredTimeStamp
    {
        get { return status.answeredTimeStamp; }
        set
        {
            status.answeredTimeStamp = value;
        }
    }
    [SuperTriggerProperty(commitedTimeStampPropertyName, commitedTimeStampPropertyDesc)]
    public DateTime commitedTimeStamp
    {
        get { return status.commitedTimeStamp; }
        set
        {
            status.commitedTimeStamp = value;
        }
    }
    #endregion


    #region MonobehaviourMethods

    /// <summary>
    /// Every ExerciseStatus change callback lands here. It logs the change and saves this
    /// component's status through ActivityController.SaveStatus. It runs inside the setters, so an
    /// action touching three status properties saves three times.
    /// </summary>
    public void OnChangeStatus(string arg="")
    {
        UnifyDebugger.Log("OnChangeStatus ex=" + this.identifier + " changed= " + arg);
        ActivityController.SaveStatus(this);
    }
    /// <summary>
    /// Unsubscribes from both page-change sources, whichever OnEnable picked, and then saves the
    /// status.
    /// </summary>
    void OnDisable()
    {
        // attributes.id is read for this log, so attributes must be set when the component is
        // disabled.
        UnifyDebugger.Log("MONO OnDisable ex=" + this.identifier + " id=" + this.attributes.id);
        if (NavController.instance != null)
            NavController.instance.PageChange -= OnExerciseCheck;
        if (LessonAppController.instance != null)
            LessonAppController.instance.PageChange -= OnExerciseCheck;
        //**it has no attributes at this moment, the order Awake OnEnable 
        ActivityController.SaveStatus(this);
    }
    /// <summary>
    /// Restores this exercise from the activity controller each time the component is enabled. If
    /// the controller's file is missing, the first exercise copies it with Load(false) and Save,
    /// and each exercise reads attributes and status without subscribing to page changes. If the
    /// file exists, the same reads happen and the exercise subscribes to NavController, or to
    /// LessonAppController when there is no NavController.
    /// </summary>
    void OnEnable()
    {
        UnifyDebugger.Log("MONO OnEnable ex=" + this.identifier + " id=" + this.attributes.id);
        if (!ActivityXML.CheckFileExists(ActivityXML.GetActivitiesPersistentPathXML))
        {
            //assert : there is not one xml file stored in presistent data folder
            if (!initializedFromResourcesFolder)
            {
                UnifyDebugger.Log("load from assets to persistent data ex=" + this.identifier + " id=" + this.attributes.id);
                ActivityController AcController = ActivityController.Load(false);
                ActivityController.Save(AcController, true, true);
                initializedFromResourcesFolder = true;
            }
            // A null status is created here with OnChangeStatus as its callback, so ReadStatus has
            // an object to fill.
            if (status == null)
            {
                status = new ExerciseStatus(OnChangeStatus, this.myComponent.guid);
            }
            // The component's identifier replaces the one in attributes. The attributes are then
            // read from the controller before the status, in that order.
            attributes.identifier = this.identifier;
            ActivityController.ReadAttributes(this);
            ActivityController.ReadStatus(this);
        }
        else
        {
            if (status == null)
            {
                status = new ExerciseStatus(OnChangeStatus, this.myComponent.guid);
            }
            attributes.identifier = this.identifier;
            ActivityController.ReadAttributes(this);
            ActivityController.ReadStatus(this);
            // Because of the else, at most one page-change source is used, and NavController wins
            // when both exist.
            if (NavController.instance != null)
                NavController.instance.PageChange += OnExerciseCheck;
            else if (LessonAppController.instance != null)
                LessonAppController.instance.PageChange += OnExerciseCheck;

        }



    }
    /// <summary>
    /// Only an OPEN page change on a committed exercise raises the on-reload committed event;
    /// anything else is ignored.
    /// </summary>
    private void OnExerciseCheck(object sender, PageChangeEventArgs e)
    {
        if (e.state == PageChangeEventArgs.PageChangeState.OPEN && status.IsCommitted)
            RaiseExerciseReloadCommittedEvent();

    }
    /// <summary>
    /// One more save at quit, added to those already made by status changes and by OnDisable.
    /// </summary>
    void OnApplicationQuit()
    {
        UnifyDebugger.Log("ex=" + this.identifier + " OnApplicationQuit saving activities");
        ActivityController.SaveStatus(this);        
    }
    void OnDestroy()
    {
    }


    #endregion

    #region OverridedMehods
    /// <summary>
    /// Definition of the Behavious's name
    /// </summary>
    public override string name
    {
        // Constant display name and description of this behaviour.
        get
        {
            return "Exercise";
        }
    }
    /// <summary>
    /// Definition of the behaviour's description
    /// </summary>
    public override string description
    {
        get
        {
            return "Exercise Behaviour";
        }
    }
    /// <summary>
    /// This defines the options for Action that will appear to the Designer
    /// </summary>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            // Built once and kept in _actionsList. Each key is an action name constant and each
            // value the method it runs, matching that method's SuperTriggerAction attribute.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>
                {
                    {actionUnAnswerName,UnAnswer },
                    {actionAnswerRightName, AnswerRight},
                    {actionAnswerWrongName, AnswerWrong },
                    {actionAnswernNoneName, AnswerNone},
                    {actionResetExerciseName,ResetExercise },
                    {actionCommitName, Commit },
                    {actionUnCommitName,UnCommit },
                    {actionLockExerciseName, LockExercise},
                    {actionUnLockExerciseName, UnLockExercise},
                    {actionLockActivityName, LockActivity},
                    {actionResetActivityName, ResetActivity},
                    {actionCommitActivityName, CommitActivity},
                };
            }
            return _actionsList;
        }
    }
    /// <summary>
    /// This defines what actions will occur in the
    /// On Component Add methord
    /// </summary>
    public override void OnAdd()
    {
        //**This is not called at the load of the component //only when add, copy, etc
        attributes = new ExerciseAttributes(this.myComponent.guid.ToString(),this.identifier);
        // Builds attributes and status from the component's guid and then resets the status. The
        // reset raises the reset event and saves once through the callback, and only afterwards
        // does SaveAttributes write the attributes, so the status is stored first.
        status = new ExerciseStatus(OnChangeStatus, myComponent.guid.ToString());
        status.Reset(this);  
        attributes.activity = ActivityController.defaultActivityName;
        status.OnChangeCallBack = OnChangeStatus;       
        ActivityController.SaveAttributes(this);
        UnifyDebugger.Log("Component OnAdd ex=" + this.identifier +" guid="+ this.myComponent.guid);
    }
    /// <summary>
    /// Loads with Load(false), removes this exercise from the controller by attributes.id, and
    /// saves with Save(controller, false, true). The save runs whether or not anything was removed;
    /// only the second log depends on the result.
    /// </summary>
    public void DestroyCallBack()
    {
        UnifyDebugger.Log("exercise="+ this.identifier +" OnDestroying");
        ActivityController actController = ActivityController.Load(false);
        bool removed = actController.RemoveExercise(this.attributes.id);//remove activity form each exercise
        if (removed)
        {
            UnifyDebugger.Log("removed exercise="+ this.identifier +" OnDetroying");
        }
        ActivityController.Save(actController, false, true);
    }
    /// <summary>
    /// The base class's destroy hook; all work is in DestroyCallBack.
    /// </summary>
    public override void OnDestroying()
    {
        this.DestroyCallBack();
    }

    /// <summary>
    /// raise, registre this events
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {//define eventsList options for Triggers
        get
        {
            // Built once and kept in _eventsList. The values start null; the keys must match the
            // names the Raise methods give to RaiseEvent.
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>
                {
                    {evActivityAllExercisesAnsweredName, null},
                    {evActivityAllExercisesCommittedName, null},
                    {evActivityAcedName, null},
                    {evActivityFailedName, null},
                    {evActivityPassedName, null},
                    {evActivityCommittedName, null},
                    {evAnsweredRightName ,null},
                    {evAnsweredNoneName, null},
                    {evAnsweredWrongName, null},
                    {evCommittedName , null},
                    {evOnReloadCommittedName,null},
                    {evAnsweredName , null},
                    {evExerciseResetedName,null }
                };

            }
            return _eventsList;
        }
    }
    /// <summary>
    /// Replays events from stored state rather than from a new action. Activity events come first:
    /// all answered, all committed, then Passed (followed by Aced) or Failed for a committed
    /// activity. Exercise events come after. Example: a wrong, committed answer in a committed,
    /// failed activity gives the all-answered and all-committed events when they hold, then Failed,
    /// Answered Wrong, Answered and Exercise Confirmed, in that order.
    /// </summary>
    public void CheckToRaiseEvents()
    {
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(this.attributes.activity);
        // A missing activity skips only the activity events; the exercise events below still run.
        if (ac != null)
        { //rise events to evaluate (commit, answer, reset)
            if (ac.AllExercisesAnswered)
            {
                //              AllAnsweredEvent
                RaiseActivityAllAnsweredEvent();
            }
            if (ac.AllExercisesCommitted)
            {
                //              AllCommitedEvent
                RaiseActivityAllCommitedEvent();
            }
            if (ac.isCommitted)
            {
                if (ac.Passed)
                {
                    //                  ActivityPassedEvent
                    RaisePassedEvent();
                    if (ac.Aced)
                    {
                        //                      ActivityAcedEvent
                        RaiseAcedEvent();
                    }
                }
                else
                {
                    //                  ActivityFailedEvent
                    RaiseFailedEvent();
                }
            }

        }
        // With no status the exercise events are skipped, rather than currentState being read
        // through a null status.
        if (status != null)
        {//**it has no attributes at this moment, the order Awake OnEnable
            switch (currentState)
            {
                // An unanswered exercise raises no answer event.
                case ExerciseState.UNANSWERED:
                    break;
                case ExerciseState.ANSWEREDRIGHT:
                    RaiseAnsweredRightEvent();
                    break;
                case ExerciseState.ANSWEREDWRONG:
                    RaiseAnsweredWrongEvent();
                    break;
                case ExerciseState.ANSWEREDNONE:
                    RaiseAnsweredNoneEvent();
                    break;
            }
            if (IsCommitted)
                RaiseExerciseCommitEvent();

        }


    }
    #endregion

    #region CustomActions
    /// <summary>
    /// Define our custom action for Trigger
    /// </summary>
    [SuperTriggerAction(actionAnswerRightName, actionAnswerRightDesc)]
    public void AnswerRight()
    {
        // Refuses and logs when the activity or exercise is locked, but a missing activity does
        // not block it. Otherwise it applies lockOnAnswer, sets the state and a UTC answer time,
        // runs CheckActivityAllAnswered, and commits when autoComplete is set. Answered Right and
        // Answered come last, so with autoComplete the Exercise Confirmed event and any activity
        // events from Commit are raised before them.
        UnifyDebugger.Log("load to know if it is locked");
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(this.attributes.activity);
        if (ac != null)
        {
            if (ac.isLocked)
            {
                UnifyDebugger.Log("cant AnswerRight: ativity is locked ex=" + identifier);
                return;
            }
        }
        if (this.status.IsLocked)
        {
            UnifyDebugger.Log("cant answer : exercise locked ex=" + this.identifier);
            return;
        }
        UnifyDebugger.Log("answer right ex=" + identifier);
        // Locking comes before Commit below. With lockOnAnswer and autoComplete both true, Commit
        // finds the exercise locked, logs and returns without committing. Each of these status
        // writes saves through its setter when the value changes.
        this.status.IsLocked = attributes.lockOnAnswer;
        status.currentState = ExerciseBehaviour.ExerciseState.ANSWEREDRIGHT;
        status.answeredTimeStamp = DateTime.UtcNow;
        // Placed after the status writes, which have already gone to SaveStatus, because it loads
        // the controller again to judge whether all exercises are answered.
        this.CheckActivityAllAnswered();
        if (attributes.autoComplete)
            this.Commit();
        RaiseAnsweredRightEvent();
    }
    /// <summary>
    /// Works like AnswerRight, except that an activity that cannot be found stops the answer with
    /// an error log instead of being let through.
    /// </summary>
    [SuperTriggerAction(actionAnswerWrongName, actionAnswerWrongDesc)]
    public void AnswerWrong()
    {
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(this.attributes.activity);
        if (ac == null)
        {
            UnifyDebugger.Log("error: activity not found!");
            return;
        }
        if (ac.isLocked)
        {
            UnifyDebugger.Log("cant AnswerWrong: ativity is locked");
            return;
        }
        else
        {
            if (status.IsLocked)
            {
                UnifyDebugger.Log("cant answer : exercise locked");
                return;
            }
            this.status.IsLocked = attributes.lockOnAnswer;
            UnifyDebugger.Log("answer wrong ex=" + identifier);
            status.currentState = ExerciseBehaviour.ExerciseState.ANSWEREDWRONG;
            status.answeredTimeStamp = DateTime.UtcNow;
            this.CheckActivityAllAnswered();
            if (attributes.autoComplete)
                this.Commit();
            RaiseAnsweredWrongEvent();
        }
    }

    /// <summary>
    /// Records an explicit no-answer after the same lock checks. It does not apply lockOnAnswer or
    /// set answeredTimeStamp, so an older time stays. Only Answered None is raised, without the
    /// general Answered event.
    /// </summary>
    [SuperTriggerAction(actionAnswernNoneName, actionAnswernNoneDesc)]
    public void AnswerNone()
    {
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(this.attributes.activity);
        if (ac.isLocked)
        {
            UnifyDebugger.Log("cant Answer None: ativity=" + this.attributes.activity + " is locked ex=" + this.identifier);
            return;
        }
        if (status.IsLocked)
        {
            UnifyDebugger.Log("cant Answer None, exercise is locked ex=" + this.identifier);
            return;
        }
        UnifyDebugger.Log("answer none ex=" + this.identifier);
        status.currentState = ExerciseBehaviour.ExerciseState.ANSWEREDNONE;
        this.CheckActivityAllAnswered();
        if (attributes.autoComplete)
            this.Commit();
        RaiseAnsweredNoneEvent();

    }
    /// <summary>
    /// Sets the state back to UNANSWERED after the two lock checks. Timestamps, the committed flag
    /// and the lock are kept, and no event is raised.
    /// </summary>
    [SuperTriggerAction(actionUnAnswerName, actionUnAnswerDesc)]
    public void UnAnswer()
    {
        ActivityController actController = ActivityController.Load(true);
        if (actController.FindActivityIn(this.attributes.activity).isLocked)
        {
            UnifyDebugger.Log("cant UnAnswer: ativity is locked ex=" + this.identifier);
            return;
        }
        if (status.IsLocked)
        {
            UnifyDebugger.Log("cant unAnswer, exercise is locked ex=" + this.identifier);
            return;
        }
        
        status.currentState = ExerciseBehaviour.ExerciseState.UNANSWERED;
        UnifyDebugger.Log("unAnswer ex=" + this.identifier);
    }
    /// <summary>
    /// Locks this exercise directly, with no activity check; the setter saves only on change. While
    /// it is locked, answering, committing and uncommitting all refuse.
    /// </summary>
    [SuperTriggerAction(actionLockExerciseName, actionLockExerciseDesc)]
    public void LockExercise()
    {
        UnifyDebugger.Log("lock ex=" + this.identifier);
        this.status.IsLocked = true;
    }
    /// <summary>
    /// Unlocks with no activity check, so the exercise actions work again as long as the activity
    /// itself is unlocked.
    /// </summary>
    [SuperTriggerAction(actionUnLockExerciseName, actionUnLockExerciseDesc)]
    public void UnLockExercise()
    {
        UnifyDebugger.Log("unlock ex=" + this.identifier);
        this.status.IsLocked = false;
    }
    /// <summary>
    /// Resets through ExerciseStatus.Reset with this component, so the reset event is raised;
    /// neither lock is checked.
    /// </summary>
    [SuperTriggerAction(actionResetExerciseName, actionResetExerciseDesc)]
    public void ResetExercise()
    {
        UnifyDebugger.Log("reseting exercise=" + this.identifier);
        status.Reset(this);
    }
    /// <summary>
    /// commit exercise, check if all exercises of activity are committed 
    /// and the Lock if lockOncommit
    /// </summary>
    [SuperTriggerAction(actionCommitName, actionCommitDesc)]
    public void Commit()
    {
        // Commits this exercise and, when that completes the activity, updates the activity. It
        // logs and stops when the activity is missing, when the activity or exercise is locked, or
        // when the exercise is already committed.
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(attributes.activity);
        if (ac == null)
        {
            UnifyDebugger.Log("commit failed, activity not found");
            return;
        }
        if (ac.isLocked)
        {
            UnifyDebugger.Log("cant commit exercise: ativity is locked");
            return;
        }
        if (this.status.IsLocked)
        {
            UnifyDebugger.Log("cant commit exercise: exercise is locked");
            return;//je nepude commitnout locknuty
        }
        // An already committed exercise is left alone; UnCommit must run first, and it also needs
        // both locks off.
        if (status.IsCommitted == true)
        {
            UnifyDebugger.Log("cant commit exercise: exercise is already committed");
            return;//je nepude znova
        }
        // Committed is set and saved first. lockOnCommit then replaces the lock, which had to be
        // false to get here, so the exercise ends locked only when lockOnCommit is true.
        this.status.IsCommitted = true;
        UnifyDebugger.Log(" commit ex=" + this.identifier + " ativity=" + ac.activityName);
        this.status.IsLocked = attributes.lockOnCommit;
        status.commitedTimeStamp = DateTime.UtcNow;
        // The exercise committed event comes right after the status is written and before the
        // activity is read again, so its handlers run before any all-committed or
        // activity-committed event.
        RaiseExerciseCommitEvent();
        // Loaded again so AllExercisesCommitted is judged with this commit included; the copy from
        // the top of the method was read before the status writes.
        actController = ActivityController.Load(true);//refresh
        ac = actController.FindActivityIn(attributes.activity);
        // When this commit completes the activity, the all-committed event is raised first. If the
        // activity auto-completes, CommitActivity then runs while the activity is still unlocked,
        // since the lock below is written only afterwards.
        if (ac.AllExercisesCommitted)
        {
            //            allCommitedEvent
            this.RaiseActivityAllCommitedEvent();
            if (ac.autoComplete)
                this.CommitActivity();
            // CommitActivity saved the activity itself: read it again so the save below keeps it.
            actController = ActivityController.Load(true);
            ac = actController.FindActivityIn(attributes.activity);
            // The time and lock go onto the copy read after CommitActivity, so that method neither
            // sees a lock set here nor loses these values to its own save. Example:
            // lockAfterCommit false and lockAfterAllExercisesCommitted true gives false || true,
            // so the activity is locked; a lock already set by CommitActivity stays because of the
            // OR.
            ac.timeStampAllCommited = DateTime.UtcNow;
            ac.isLocked = ac.isLocked || ac.lockAfterAllExercisesCommitted;
        }
        // Saves the current copy; when not every exercise is committed, this is the copy reloaded
        // after the status writes, unchanged.
        ActivityController.Save(actController, true, true);
    }
    /// <summary>
    /// Clears only the exercise's committed flag after the two lock checks. The commit time, the
    /// lock and the activity's committed state are untouched, and no event is raised.
    /// </summary>
    [SuperTriggerAction(actionUnCommitName, actionUnCommitDesc)]
    public void UnCommit()
    {
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(attributes.activity);
        if (ac.isLocked)
        {
            UnifyDebugger.Log("cant Uncommit exercise: ativity is locked");
            return;
        }
        if (this.status.IsLocked)
        {
            UnifyDebugger.Log("cant uncommit, exercise is locked");
            return;//je nepude commitnout locknuty
        }
        UnifyDebugger.Log("ex=" + this.identifier + " action=Uncommit");
        this.status.IsCommitted = false;
    }
    /// <summary>
    /// Commits the whole activity unless it is locked or already committed: it stamps the UTC time
    /// and sets isLocked to lockAfterCommit. It then saves, reads the activity back, and raises
    /// Passed (followed by Aced when aced) or Failed from that copy. A second save follows, and
    /// Activity Committed is raised last.
    /// </summary>
    [SuperTriggerAction(actionCommitActivityName, actionCommitActivityDesc)]
    public void CommitActivity()
    {
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(attributes.activity);

        if (ac.isLocked)
        {
            UnifyDebugger.Log("cant Commit Activity: ativity is locked");
            return;
        }
        if (ac.isCommitted)
        {
            UnifyDebugger.Log("cant Commit Activity: ativity is aready committed");
            return;
        }
        UnifyDebugger.Log("CommitActivity : " + ac.activityName);
        ac.isCommitted = true;
        ac.timeStampActivityCommitted = System.DateTime.UtcNow;
        // A plain assignment: the guard above already required isLocked to be false, so this can
        // only lock, and only when lockAfterCommit is true.
        ac.isLocked = ac.lockAfterCommit;
        ActivityController.Save(actController, true, true);
        // Saved and read back before the outcome checks, so Passed and Aced come from the copy
        // just written.
        actController = ActivityController.Load(true);
        ac = actController.FindActivityIn(attributes.activity);
        if (ac.Passed)
        {
            //                  ActivityPassedEvent
            this.RaisePassedEvent();
            if (ac.Aced)
            {
                //                      ActivityAcedEvent
                this.RaiseAcedEvent();
            }
        }
        else
        {
            //                  ActivityFailedEvent
            this.RaiseFailedEvent();
        }
        // The second save stores the copy as it stands after the outcome events; Activity
        // Committed is raised only after it.
        ActivityController.Save(actController, true, true);
        this.RaiseActivityCommitted();
    }
    /// <summary>
    /// Locks the activity with no check and saves; every answer and commit action then refuses for
    /// exercises in it.
    /// </summary>
    [SuperTriggerAction(actionLockActivityName, actionLockActivityDesc)]
    public void LockActivity()
    {
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(attributes.activity);
        UnifyDebugger.Log("LockActivity : locking activity activity=" + ac.activityName);
        ac.isLocked = true;
        ActivityController.Save(actController, true, true);
    }
    /// <summary>
    /// Resets the activity through Activity.Reset with the loaded controller and saves. Then
    /// ActivityController.ReadStatus reloads each ExerciseBehaviour that FindAllExercise returns,
    /// so components in the scene pick up the reset values. No lock is checked.
    /// </summary>
    [SuperTriggerAction(actionResetActivityName, actionResetActivityDesc)]
    public void ResetActivity()
    {
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(attributes.activity);
        UnifyDebugger.Log("ResetActivity : reseting activity=" + ac.activityName);
        ac.Reset(actController);
        ActivityController.Save(actController, true, true);
        // All exercises found are read again, not only those belonging to this activity.
        ExerciseBehaviour[] exercises = ActivityController.FindAllExercise();
        foreach (ExerciseBehaviour exer in exercises)
        {
            ActivityController.ReadStatus(exer);
        }
    }
    #endregion
    #region CustomMethods
    /// <summary>
    /// Called after every answer. When all exercises of the activity are answered, it stamps
    /// timeStampAllAnswered, raises the all-answered event and calls updateActivity. This repeats
    /// on every later answer while that still holds, so the time moves and the event fires again.
    /// The controller is saved in every case except a missing activity.
    /// </summary>
    public void CheckActivityAllAnswered()
    {
        ActivityController actController = ActivityController.Load(true);
        Activity ac = actController.FindActivityIn(this.attributes.activity);
        if (ac == null)
        {
            UnifyDebugger.Log("erro activity not found");
            return;
        }
        if (ac.AllExercisesAnswered)//every exercise
        {
            ac.timeStampAllAnswered = DateTime.UtcNow;
            RaiseActivityAllAnsweredEvent();
            // updateActivity receives the activity name and works on this same controller copy
            // before the save below.
            actController.updateActivity(ac.activityName);
        }
        ActivityController.Save(actController, true, true);
    }
    /// <summary>
    /// Tells whether any trigger in the scene is set up to run Commit. It checks TriggerBehaviour
    /// components first, then SuperTriggerBehaviour components, and returns at the first match.
    /// Unity's FindObjectsOfType skips inactive objects by default.
    /// </summary>
    public bool FindIfConfirmActionIsSet()
    {
        //////////////////////SuperTrigger////////////////////////
        TriggerBehaviour[] all = GameObject.FindObjectsOfType<TriggerBehaviour>();
        // Returning at the first match means the order in which components are found affects only
        // how long the search takes.
        foreach (TriggerBehaviour tr in all)
        {
            // The two lists are tested one after the other: this component must appear in
            // targets_AR and the Commit name in targets_AK.
            if (tr.targets_AR.Contains(this) && tr.targets_AK.Contains(actionCommitName))
            {
                return true;
            }
        }
        //////////////////////SuperTrigger////////////////////////
        SuperTriggerBehaviour[] allST = GameObject.FindObjectsOfType<SuperTriggerBehaviour>();
        foreach (SuperTriggerBehaviour tr in allST)
        {
            // For SuperTriggerBehaviour only the action key is compared with actionCommitName,
            // across every action array of every such component.
            foreach (SuperTriggerActionArray trA in tr.triggerActions)
            {
                List<SuperTriggerActionNode> actions = trA.actionNodes.ToList();
                if (actions.Find(a => a.actionSource.key == actionCommitName) != null)
                {
                    return true;
                }

            }
        }
        return false;
    }

    

    #endregion

    #region RaiseEvents
    /// <summary>
    /// Each Raise method calls RaiseEvent twice, with the private delegate for handlers added
    /// through the public event and with the event name used in eventsList, and then logs.
    /// </summary>
    public void RaiseExerciseResetedEvent()
    {
        RaiseEvent(InvokerExerciseReseted);
        RaiseEvent(evExerciseResetedName);
        UnifyDebugger.Log("ex=" + this.identifier + "activity=" + this.attributes.activity + " raise event=" + evExerciseResetedName);
    }
    public void RaiseExerciseCommitEvent()
    {
        RaiseEvent(InvokerCommitted);
        RaiseEvent(evCommittedName);
        UnifyDebugger.Log("ex=" + this.identifier + "activity=" + this.attributes.activity + " raise event=" + evCommittedName);
    }
    #region Activity
    /// <summary>
    /// Activity-level events are raised on the component of the exercise that committed the
    /// activity or ran CheckToRaiseEvents.
    /// </summary>
    public void RaisePassedEvent()
    {
        RaiseEvent(InvokerActivityPassed);
        RaiseEvent(evActivityPassedName);
        UnifyDebugger.Log("ex=" + this.identifier + "activity=" + this.attributes.activity + " raise event=" + evActivityPassedName);
    }
    public void RaiseAcedEvent()
    {
        RaiseEvent(InvokerActivityAced);
        RaiseEvent(evActivityAcedName);
        UnifyDebugger.Log("ex=" + this.identifier + " activity=" + this.attributes.activity + " raise event=" + evActivityAcedName);
    }
    public void RaiseFailedEvent()
    {
        RaiseEvent(InvokerActivityFailed);
        RaiseEvent(evActivityFailedName);
        UnifyDebugger.Log("ex=" + this.identifier + "activity=" + this.attributes.activity + " raise event=" + evActivityFailedName);
    }
    public void RaiseActivityCommitted()
    {
        RaiseEvent(InvokerActivityCommitted);
        RaiseEvent(evActivityCommittedName);
        UnifyDebugger.Log("ex=" + this.identifier + "activity=" + this.attributes.activity + " raise event=" + evActivityCommittedName);
    }
    public void RaiseActivityAllCommitedEvent()
    {
        RaiseEvent(InvokerActivityAllExercisesCommitted);
        RaiseEvent(evActivityAllExercisesCommittedName);
        UnifyDebugger.Log("ex=" + this.identifier + "activity=" + this.attributes.activity + " raise event=" + evActivityAllExercisesCommittedName);
    }
    public void RaiseActivityAllAnsweredEvent()
    {
        RaiseEvent(InvokerActivityAllExercisesAnswered);
        RaiseEvent(evActivityAllExercisesAnsweredName);
        UnifyDebugger.Log("ex=" + this.identifier + " activity=" + this.attributes.activity + " raise event=" + evActivityAllExercisesAnsweredName);
    }
    #endregion
    /// <summary>
    /// The specific Answered Right pair is raised before the general Answered pair;
    /// RaiseAnsweredWrongEvent uses the same order.
    /// </summary>
    public void RaiseAnsweredRightEvent()
    {
        RaiseEvent(InvokerAnsweredRight);
        RaiseEvent(evAnsweredRightName);
        RaiseEvent(InvokerAnswered );  
        RaiseEvent(evAnsweredName);
        UnifyDebugger.Log("ex=" + this.identifier + " activity=" + this.attributes.activity + " raise event=" + evAnsweredRightName);
        
    }
    public void RaiseAnsweredWrongEvent()
    {
        RaiseEvent(InvokerAnsweredWrong);
        RaiseEvent(evAnsweredWrongName);
        RaiseEvent(InvokerAnswered );
        RaiseEvent(evAnsweredName);
        UnifyDebugger.Log("ex=" + this.identifier + " activity=" + this.attributes.activity + " raise event=" + evAnsweredWrongName );
        
    }
    /// <summary>
    /// Unlike the right and wrong cases, no general Answered event is raised here.
    /// </summary>
    public void RaiseAnsweredNoneEvent()
    {
        RaiseEvent(InvokerAnsweredNone);
        RaiseEvent(evAnsweredNoneName);
        UnifyDebugger.Log("ex=" + this.identifier + " activity=" + this.attributes.activity + " raise event=" + evAnsweredNoneName);
    }
    
    /// <summary>
    /// Only OnExerciseCheck calls this, on page open, for an exercise that is already committed.
    /// </summary>
    public void RaiseExerciseReloadCommittedEvent()
    {
        RaiseEvent(InvokerOnReloadCommitted);
        RaiseEvent(evOnReloadCommittedName);
        UnifyDebugger.Log("ex=" + this.identifier + " activity=" + this.attributes.activity + " raise event=" + evOnReloadCommittedName);
       
    }

    #endregion
}
