/*
 * Shows a question and an answer as two TextMeshes and lets the user type the answer with the
 * platform keyboard. EditAnswer makes this instance the static activeQuestionnaire, sending any
 * previous one's answer first, and opens the keyboard. While the keyboard stays open, Update
 * copies its text into answerLabel each frame, and once the keyboard closes, Update calls
 * SendAnswer. While editing, OnGUI draws a dark full-screen overlay with the question and the live
 * answer. The questActive and prevActive flags record whether this instance owns the current
 * keyboard session and whether it has seen that session open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QuestionnaireComponent : BaseComponent
{
        #region Exposed Methods
        #region Questionnaire

        [SuperTriggerPropertyAttribute(questionLabelPropertyName, questionLabelPropertyDesc)]
        public string questionLabel
        {
                get { return _questionLabel; }
                // The chained assignment stores the value and pushes it to labelMesh in one step,
                // so labelMesh must be assigned before this setter runs.
                set { labelMesh.text = _questionLabel = value;}
        }

        [SuperTriggerPropertyAttribute(answerLabelPropertyName, answerLabelPropertyDesc)]
        public string answerLabel
        {
                get { return _answerLabel; }
                set { answerMesh.text = _answerLabel = value;}
        }

        [SuperTriggerPropertyAttribute(questionVisiblePropertyName, questionVisiblePropertyDesc)]
        public bool questionVisible
        {
                get { return _questionVisible; }
                // The setter calls HideMeshes, so the renderer state changes at once. It combines
                // this flag with visibleInHierarchy.
                set
                {
                        _questionVisible = value;
                        HideMeshes();
                }
        }

        [SuperTriggerPropertyAttribute(answerVisiblePropertyName, answerVisiblePropertyDesc)]
        public bool answerVisible
        {
                get { return _answerVisible; }
                set
                {
                        _answerVisible = value;
                        HideMeshes();
                }
        }

        [SuperTriggerPropertyAttribute(textAlignmentPropertyName, textAlignmentPropertyDesc)]
        public TextAlignment textAlignment
        {
                get { return _textAlignment; }
                // Both meshes get the same alignment. The question is anchored at its lower edge
                // and the answer at its upper edge, so the question text extends upward and the
                // answer extends downward from their positions.
                set { answerMesh.alignment = labelMesh.alignment = _textAlignment = value;
                        switch(value)
                        {
                                case TextAlignment.Left:
                                        labelMesh.anchor = TextAnchor.LowerLeft;
                                        answerMesh.anchor = TextAnchor.UpperLeft;
                                        break;
                                case TextAlignment.Center:
                                        labelMesh.anchor = TextAnchor.LowerCenter;
                                        answerMesh.anchor = TextAnchor.UpperCenter;
                                        break;
                                case TextAlignment.Right:
                                        labelMesh.anchor = TextAnchor.LowerRight;
                                        answerMesh.anchor = TextAnchor.UpperRight;
                                        break;

                        }
                }
        }

        #endregion Questionnaire

        #region Actions
        /// <summary>
        /// Edits the answer.
        /// </summary>
        [SuperTriggerActionAttribute(editAnswerActionName, editAnswerActionDesc)]
        public void EditAnswer()
        {
                // INCOMPLETE is reported when editing starts, and SendAnswer later reports
                // COMPLETED.
                TriggerAccessEvent((int)ComponentAcessDescription.INCOMPLETE);
                // Only one questionnaire edits at a time. The previous one sends its answer,
                // closing the keyboard if it is open, before this one takes over. If the previous
                // one is this instance, it sends and then reopens.
                if(activeQuestionnaire != null)
                {
                        activeQuestionnaire.SendAnswer();
                }
                activeQuestionnaire = this;
                questActive = true;
                // The keyboard opens with the current answer as its starting text, so edits
                // continue from the previous answer.
                keyboard.OpenKeyboard(answerLabel, false,PIKeyboard.KeyboardType.Default,false,true,false, false, string.Empty );
        }

        /// <summary>
        /// Sends the answer.
        /// </summary>
        [SuperTriggerActionAttribute(sendAnswerActionName, sendAnswerActionDesc)]
        public void SendAnswer()
        {
                TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
                // Clearing both flags stops Update from copying keyboard text or calling
                // SendAnswer again.
                prevActive = questActive =false;
                activeQuestionnaire = null;
                // The keyboard is closed only if still open. When Update calls this after the
                // keyboard has closed, the step is skipped.
                if(keyboard.isActive)
                {
                        keyboard.CloseKeyboard();
                }
        }


        #endregion Actions
        #endregion Exposed Methods

        #region Exposable Names
        #region Questionnaire

        private const string questionLabelPropertyName = "Question Label";
        private const string questionLabelPropertyDesc = @"Description for the <b>Question Label</b> property.";
        
        private const string answerLabelPropertyName = "Answer Label";
        private const string answerLabelPropertyDesc = @"Description for the <b>Answer Label</b> property.";
        
        private const string questionVisiblePropertyName = "Question Visible";
        private const string questionVisiblePropertyDesc = @"Description for the <b>Question Visible</b> property.";
        
        private const string answerVisiblePropertyName = "Answer Visible";
        private const string answerVisiblePropertyDesc = @"Description for the <b>Answer Visible</b> property.";
        
        private const string textAlignmentPropertyName = "Text Alignment";
        private const string textAlignmentPropertyDesc = @"Description for the <b>Text Alignment</b> property.";
        
        private const string editAnswerActionName = "Edit Answer";
        private const string editAnswerActionDesc = @"Description for the <b>Edit Answer</b> action.";
        
        private const string sendAnswerActionName = "Send Answer";
        private const string sendAnswerActionDesc = @"Description for the <b>Send Answer</b> action.";

        #endregion Questionnaire
        #endregion Exposable Names

        #region Fields
        [HideInInspector][SerializeField]
        private string _questionLabel = string.Empty;
        [HideInInspector][SerializeField]
        private string _answerLabel = string.Empty;
        [HideInInspector][SerializeField]
        private bool _questionVisible = true;
        [SerializeField][HideInInspector]
        private bool _answerVisible = true;
        [SerializeField][HideInInspector]
        private TextAlignment _textAlignment = TextAlignment.Center;

        /// <summary>
        /// This field is static and shared by all instances. It holds whichever questionnaire is
        /// currently editing, or null.
        /// </summary>
        public static QuestionnaireComponent activeQuestionnaire;
        public TextMesh labelMesh;
        public TextMesh answerMesh;

        /// <summary>
        /// Set by EditAnswer and cleared by SendAnswer. It gates both the text copy in Update and
        /// the overlay in OnGUI.
        /// </summary>
        bool questActive;
        /// <summary>
        /// Set once this instance has copied keyboard text. When the keyboard is later seen closed,
        /// it makes Update send the answer.
        /// </summary>
        bool prevActive;
        PIKeyboard keyboard;
        #endregion Fields

        #region Engine
        protected override void Awake()
        {
                base.Awake();
        }

        protected override void Start()
        {
                base.Start();
                // The keyboard is fetched in Start, and Update and OnGUI read it every frame from
                // then on.
                keyboard = PlatformManagerFactory.GetKeyboard();
                // Only the mesh text is cleared. _answerLabel keeps its serialized value, which
                // EditAnswer later passes to the keyboard.
                answerMesh.text = string.Empty;
        }

        void Update()
        {
                // Trace: in a frame where the keyboard is open and questActive is set, the text is
                // copied and prevActive becomes true. In the first frame where it is closed,
                // SendAnswer clears both flags. An instance that is not editing has questActive
                // false and never copies.
                if(keyboard.isActive)
                {
                        if(questActive)
                        {
                                answerLabel = keyboard.GetText();
                                prevActive = true;
                        }
                }
                else if(prevActive)
                {
                        SendAnswer();
                }
        }

        void OnGUI()
        {
                if(keyboard.isActive && questActive)
                {
                        // The overlay covers the whole screen, and the two boxes each take a
                        // quarter of its height. For example, on a 1080-pixel-high screen, the
                        // question fills rows 0 to 270 and the answer fills rows 270 to 540.
                        Rect area = new Rect(0,0,Screen.width, Screen.height);
                        // The first use of styles builds Styles. Its constructor reads GUI.skin,
                        // which Unity allows only during OnGUI.
                        GUI.DrawTexture(area, styles.blackBackground);

                        area.height /= 4;
                        GUI.Box(area, questionLabel, styles.questionGUIStyle);
                        area.y+=area.height;
                        GUI.Box(area, answerLabel, styles.answerGUIStyle);
                }
        }

        /// <summary>
        /// On a font change, the custom material on the label's ImageEfxBehaviour is cleared and a
        /// new Material copied from the font's material is assigned. That component must exist on
        /// the label. Size and colour are written only when they differ, while style and line
        /// spacing are always written.
        /// </summary>
        public void UpdateLabelFont(Font font, int fontSize,  Color fontColor, FontStyle fontStyle, float lineSpacing)
        {
                if(font!=labelMesh.font)
                {
                        labelMesh.font = font;
                        labelMesh.gameObject.GetComponent<ImageEfxBehaviour>().customMaterial = null;
                        labelMesh.GetComponent<Renderer>().sharedMaterial = new Material(font.material);
                }
                if(fontSize != labelMesh.fontSize)
                {
                        labelMesh.fontSize = fontSize;
                }
                if(fontColor != labelMesh.color)
                {
                labelMesh.color = fontColor;
                }
                labelMesh.fontStyle = fontStyle;
                labelMesh.lineSpacing = lineSpacing;

        }

        /// <summary>
        /// This mirrors UpdateLabelFont for answerMesh. A font change creates a new Material copy
        /// and needs an ImageEfxBehaviour on the answer object.
        /// </summary>
        public void UpdateAnswerFont(Font font, int fontSize,  Color fontColor, FontStyle fontStyle, float lineSpacing)
        {
                if(font!=answerMesh.font)
                {
                        answerMesh.font = font;
                        answerMesh.gameObject.GetComponent<ImageEfxBehaviour>().customMaterial = null;
                        answerMesh.GetComponent<Renderer>().sharedMaterial = new Material(font.material);
                }
                if(fontSize != answerMesh.fontSize)
                {
                        answerMesh.fontSize = fontSize;
                }
                if(fontColor != answerMesh.color)
                {
                answerMesh.color = fontColor;
                }
                answerMesh.fontStyle = fontStyle;
                answerMesh.lineSpacing = lineSpacing;
        }

        Styles _styles;
        Styles styles
        {
                // Styles is created on first access and reused afterwards, once per component.
                get {return _styles = _styles ?? new Styles();} 
        }

        class Styles
        {
                public Texture2D blackBackground;
                /// <summary>
                /// Black with alpha 0.9, so the scene stays faintly visible behind the overlay.
                /// </summary>
                public Color blackBG = new Color(0,0,0,0.9f);
                public GUIStyle questionGUIStyle;
                public GUIStyle answerGUIStyle;

                public Styles()
                {
                        // A one-pixel texture is filled with blackBG, and Apply uploads it.
                        // DrawTexture then stretches it over the whole screen area.
                        blackBackground = new Texture2D(1,1);
                        blackBackground.SetPixel(0,0,blackBG);
                        blackBackground.Apply();

                        // Both styles copy the skin's label style. The question is bottom-centred
                        // at size 30 and the answer is top-centred at size 20, so they meet at the
                        // quarter-height line.
                        questionGUIStyle = new GUIStyle(GUI.skin.label);
                        questionGUIStyle.alignment = TextAnchor.LowerCenter;
                        questionGUIStyle.wordWrap = true;
                        questionGUIStyle.fontSize = 30;
                        answerGUIStyle = new GUIStyle(GUI.skin.label);
                        answerGUIStyle.alignment = TextAnchor.UpperCenter;
                        answerGUIStyle.wordWrap = true;
                        answerGUIStyle.fontSize = 20;

                        // The question text gets the colour with RGB 76, 126, 255, and the answer
                        // text gets white.
                        UpdateFontColor(questionGUIStyle, new Color32(76,126,255,255));
                        UpdateFontColor(answerGUIStyle, Color.white);
                
                }

                /// <summary>
                /// The colour is written to all eight state slots, so the text keeps one colour
                /// when hovered, focused or active.
                /// </summary>
                public void UpdateFontColor(GUIStyle style, Color fontColor)
                {
                        style.normal.textColor = fontColor;
                        style.onNormal.textColor = fontColor;
                        style.hover.textColor = fontColor;
                        style.onHover.textColor = fontColor;
                        style.focused.textColor = fontColor;
                        style.onFocused.textColor = fontColor;
                        style.active.textColor = fontColor;
                        style.onActive.textColor = fontColor;
                }
        }

        #endregion Engine

        #region componentHooks

        public override void Reset()
        {
                base.Reset();
        }

        public override string name
        {
                get { return "Questionnaire"; }
        }

        public override void OnInstantiate()
        {
                base.OnInstantiate();
        }

        public override Texture GetMainTexture()
        {
                return null;
        }

        public override BoxCollider GetMainCollider()
        {
                return null;
        }

        public override void UpdateCollider()
        {

        }

        public override Vector2 GetMainSize()
        {
                return Vector2.zero;
        }

        public override void OnRevert()
        {
        }

        public override void OnCluster()
        {

        }

        protected override void HideColliders_Child(){
        }

        protected override void HideMeshes()
        {
                // Each mesh renders only when the component is visible in the hierarchy and its
                // own visibility flag is set.
                labelMesh.GetComponent<Renderer>().enabled = visibleInHierarchy && questionVisible;
                answerMesh.GetComponent<Renderer>().enabled = visibleInHierarchy && answerVisible;
        }
        #endregion

        #region IActionTrigger
        public override Dictionary<string, Action> actionsList 
        {
                get
                { 
                        // Built once and cached. It adds the edit and send actions on top of the
                        // base actions.
                        if (_actionsList == null)
                                _actionsList = new Dictionary<string, Action> (base.actionsList) { 
                                           { editAnswerActionName,   EditAnswer  },
                                           { sendAnswerActionName,   SendAnswer  },
                                };
                        return _actionsList;
                }
        }

        #endregion IActionTrigger

        #region IEventProvider

        public override Dictionary<string,EventHandler<EventArgs>> eventsList 
        {
                get
                { 
                        // Copies the base events unchanged. The questionnaire adds no events of
                        // its own.
                        if (_eventsList == null)
                                _eventsList = new Dictionary<string,EventHandler<EventArgs>> (base.eventsList) { 
                                };
                        return _eventsList;
                }
        }

        #endregion IEventProvider
}
