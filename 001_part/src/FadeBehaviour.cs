using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// <para>Plugin behaviour for creating fade animations for the object it's attached to.</para>
/// </summary>
public class FadeBehaviour : BaseBehaviour
{	
	/// <summary>
    /// Event trigger method for evFadeStarted
    /// </summary>
    public static readonly string evFadeStarted = "Fade Started";
    
	/// <summary>
    /// Event trigger method for evFadeCompleted
    /// </summary>
    public static readonly string evFadeCompleted = "Fade Completed";
    
	/// <summary>
    /// Event trigger method for evFadeRevertStarted
    /// </summary>
    public static readonly string evFadeRevertStarted = "Fade Revert Started";
    
	/// <summary>
    /// Event trigger method for evFadeRevertCompleted
    /// </summary>
    public static readonly string evFadeRevertCompleted = "Fade Revert Completed";

	private const string fadeStartedEventName = "Fade Started";

	private const string fadeStartedEventDesc = "The fade animation has begun.";

	/// <summary>
	/// <b>"Fade Started"</b> event enables users to execute triggers from inside while the event is fired. Executed because "<i>The fade animation has begun.</i>".
	/// <pre>
	///		@fadeBehaviourRef.fadeStartedEvent += ...;
	///		@fadeBehaviourRef.fadeStartedEvent += delegate (object sender, EventArgs e) { ... };
	/// </pre>
	/// </summary>
	[SuperTriggerEvent(FadeBehaviour.fadeStartedEventName, FadeBehaviour.fadeStartedEventDesc)]
	public event EventHandler<EventArgs> fadeStartedEvent
	{
		add
		{
			fadeStartedInvoker += value;
		}
		remove
		{
			fadeStartedInvoker -= value;
		}
	}
	private EventHandler<EventArgs> fadeStartedInvoker;

	private const string fadeCompletedEventName = "Fade Completed";

	private const string fadeCompletedEventDesc = "The fade animation has completed.";

	/// <summary>
	/// <b>"Fade Completed"</b> event enables users to execute triggers from inside while the event is fired. Executed because "<i>The fade animation has completed.</i>".
	/// <pre>
	///		@fadeBehaviourRef.fadeCompletedEvent += ...;
	///		@fadeBehaviourRef.fadeCompletedEvent += delegate (object sender, EventArgs e) { ... };
	/// </pre>
	/// </summary>
	[SuperTriggerEvent(FadeBehaviour.fadeCompletedEventName, FadeBehaviour.fadeCompletedEventDesc)]
	public event EventHandler<EventArgs> fadeCompletedEvent
	{
		add
		{
			fadeCompletedInvoker += value;
		}
		remove
		{
			fadeCompletedInvoker -= value;
		}
	}
	private EventHandler<EventArgs> fadeCompletedInvoker;

	private const string fadeRevertStartedEventName = "Fade Revert Started";

	private const string fadeRevertStartedEventDesc = "The reverse fade animation has begun.";

	/// <summary>
	/// <b>"Fade Revert Started"</b> event enables users to execute triggers from inside while the event is fired. Executed because "<i>The reverse fade animation has begun.</i>".
	/// <pre>
	///		@fadeBehaviourRef.fadeRevertStartedEvent += ...;
	///		@fadeBehaviourRef.fadeRevertStartedEvent += delegate (object sender, EventArgs e) { ... };
	/// </pre>
	/// </summary>
	[SuperTriggerEvent(FadeBehaviour.fadeRevertStartedEventName, FadeBehaviour.fadeRevertStartedEventDesc)]
	public event EventHandler<EventArgs> fadeRevertStartedEvent
	{
		add
		{
			fadeRevertStartedInvoker += value;
		}
		remove
		{
			fadeRevertStartedInvoker -= value;
		}
	}
	private EventHandler<EventArgs> fadeRevertStartedInvoker;

	private const string fadeRevertCompletedEventName = "Fade Revert Completed";

	private const string fadeRevertCompletedEventDesc = "The reverse fade animation has completed.";

	/// <summary>
	/// <b>"Fade Revert Completed"</b> event enables users to execute triggers from inside while the event is fired. Executed because "<i>The reverse fade animation has completed.</i>".
	/// <pre>
	///		@fadeBehaviourRef.fadeRevertCompletedEvent += ...;
	///		@fadeBehaviourRef.fadeRevertCompletedEvent += delegate (object sender, EventArgs e) { ... };
	/// </pre>
	/// </summary>
	[SuperTriggerEvent(FadeBehaviour.fadeRevertCompletedEventName, FadeBehaviour.fadeRevertCompletedEventDesc)]
	public event EventHandler<EventArgs> fadeRevertCompletedEvent
	{
		add
		{
			fadeRevertCompletedInvoker += value;
		}
		remove
		{
			fadeRevertCompletedInvoker -= value;
		}
	}
	private EventHandler<EventArgs> fadeRevertCompletedInvoker;

	private const string transparencyPropertyName = "Transparency";

	private const string transparencyPropertyDesc = "Description for the <b>Transparency</b> property.";

	/// <summary>
	/// <b>"Transparency"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FadeBehaviour.transparencyPropertyName, FadeBehaviour.transparencyPropertyDesc)]
	public float transparency
	{
		get
		{
			return _transparency;
		}
		set
		{
			_transparency = value;
		}
	}
	[SerializeField, HideInInspector]
	private float _transparency = 0.0f;

	private const string autoPlayPropertyName = "Auto Play";

	private const string autoPlayPropertyDesc = "Description for the <b>Auto Play</b> property.";

	/// <summary>
	/// <b>"Auto Play"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FadeBehaviour.autoPlayPropertyName, FadeBehaviour.autoPlayPropertyDesc)]
	public bool autoPlay
	{
		get
		{
			return _autoPlay;
		}
		set
		{
			_autoPlay = value;
		}
	}
	[SerializeField, HideInInspector]
	private bool _autoPlay = false;

	private const string delayPropertyName = "Delay";

	private const string delayPropertyDesc = "Description for the <b>Delay</b> property.";

	/// <summary>
	/// <b>"Delay"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FadeBehaviour.delayPropertyName, FadeBehaviour.delayPropertyDesc)]
	public float delay
	{
		get
		{
			return _delay;
		}
		set
		{
			_delay = value;
		}
	}
	[SerializeField, HideInInspector]
	private float _delay = 0.0f;

	private const string timePropertyName = "Time";

	private const string timePropertyDesc = "Description for the <b>Time</b> property.";

	/// <summary>
	/// <b>"Time"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FadeBehaviour.timePropertyName, FadeBehaviour.timePropertyDesc)]
	public float time
	{
		get
		{
			return _time;
		}
		set
		{
			_time = value;
		}
	}
	[SerializeField, HideInInspector]
	private float _time = 1.0f;

	private const string fadeTypePropertyName = "Fade Type";

	private const string fadeTypePropertyDesc = "Description for the <b>Fade Type</b> property.";

	/// <summary>
	/// <b>"Fade Type"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FadeBehaviour.fadeTypePropertyName, FadeBehaviour.fadeTypePropertyDesc)]
	public FadeType fadeType
	{
		get
		{
			return _fadeType;
		}
		set
		{
			_fadeType = value;
		}
	}
	[SerializeField, HideInInspector]
	private FadeType _fadeType;

	private const string loopTypePropertyName = "Loop Type";

	private const string loopTypePropertyDesc = "Description for the <b>Loop Type</b> property.";

	/// <summary>
	/// <b>"Loop Type"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FadeBehaviour.loopTypePropertyName, FadeBehaviour.loopTypePropertyDesc)]
	public iTween.LoopType loopType
	{
		get
		{
			return _loopType;
		}
		set
		{
			_loopType = value;
		}
	}
	[SerializeField, HideInInspector]
	private iTween.LoopType _loopType;

	private const string easeTypePropertyName = "Ease Type";

	private const string easeTypePropertyDesc = "Description for the <b>Ease Type</b> property.";

	/// <summary>
	/// <b>"Ease Type"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FadeBehaviour.easeTypePropertyName, FadeBehaviour.easeTypePropertyDesc)]
	public iTween.EaseType easeType
	{
		get
		{
			return _easeType;
		}
		set
		{
			_easeType = value;
		}
	}
	[SerializeField, HideInInspector]
	private iTween.EaseType _easeType;

	private const string playFadeActionName = "Play Fade";

    private const string playFadeActionDesc = "Plays the configured fade animation.";
	/// <summary>
	/// <b>"Play Fade"</b> method_description_
	/// </summary>
	[SuperTriggerAction(FadeBehaviour.playFadeActionName, FadeBehaviour.playFadeActionDesc)]
	public void PlayFade()
	{
		// PlayFade only runs when the fade is not consumed, so a second call before a revert or
		// reset is ignored rather than starting a parallel tween; the flag flips before the
		// coroutine starts.
		if (!consumed)
		{
			this.consumed = true;
			this.playRevert = false;
			fadeCoroutine = StartCoroutine(FadeCoroutine());
		}
	}

	private const string revertFadeActionName = "Revert Fade";

    private const string revertFadeActionDesc = "Plays the fade animation with the reverted configuration.";
	/// <summary>
	/// <b>"Revert Fade"</b> method_description_
	/// </summary>
	[SuperTriggerAction(FadeBehaviour.revertFadeActionName, FadeBehaviour.revertFadeActionDesc)]
	public void RevertFade()
	{
		// RevertFade only runs after a forward fade has consumed the flag, and clears it so
		// PlayFade can run again; a revert with nothing played is ignored.
		if (consumed)
		{
			this.consumed = false;
			this.playRevert = true;
			if (gameObject.activeInHierarchy)
			{
				iTween.Stop(gameObject, "value");
			}
			if (fadeCoroutine != null)
			{
				StopCoroutine(fadeCoroutine);
			}
			fadeCoroutine = StartCoroutine(FadeCoroutine());
		}
	}

	private const string resetFadeActionName = "Reset Fade";

	private const string resetFadeActionDesc = "Resets the alpha value without animation.";

	/// <summary>
	/// <b>"Reset Fade"</b> method_description_
	/// </summary>
	[SuperTriggerAction(FadeBehaviour.resetFadeActionName, FadeBehaviour.resetFadeActionDesc)]
	public void ResetFade()
	{
		// The active-hierarchy check matters because iTween works through components on the game
		// object, so a stop on an inactive object is skipped.
		if (gameObject.activeInHierarchy)
		{
			iTween.Stop(gameObject, "value");
		}
		// The coroutine is stopped as well as the tween, otherwise its pending wait would still
		// fire the completed events after the reset.
		if (fadeCoroutine != null)
		{
			StopCoroutine(fadeCoroutine);
		}
		// Clearing consumed here lets PlayFade run again, and the alpha snaps to the start value
		// with no animation and no events.
		consumed = false;
		// startTransparency is only set in Start, so a reset before Start pushes the field's
		// default value of zero.
		OnFadeUpdate(startTransparency);
	}

	private bool consumed = false;
	
	private bool playRevert = false;
	
	private Coroutine fadeCoroutine;
	
	private Dictionary<int, float> initialValueDictionary = new Dictionary<int, float>();
	
	void Awake()
	{
		base.Awake();
		// The search includes inactive children, so Image3D pieces hidden at load also get the
		// fade effect before any fade runs.
		Image3D[] imageBehaviours = gameObject.GetComponentsInChildren<Image3D>(true);
        foreach (Image3D b in imageBehaviours)
        {
            b.SetEffects(Image3D.EfxType.FADE);
        }
	}

	private float startTransparency;

	private float endTransparency;

	void Start()
	{
		// IN goes from the configured transparency up to full alpha and OUT goes from full alpha
		// down to it; with transparency 0.3, IN runs 0.3 to 1 and OUT runs 1 to 0.3.
		switch (fadeType)
		{
			case FadeType.IN:
				startTransparency = transparency;
				endTransparency = 1f;
				break;
			
			case FadeType.OUT:
				startTransparency = 1f;
				endTransparency = transparency;
				break;
			
			default: break;
		}
		// ResetFade in Start applies the start alpha at once, so a fade-in element is drawn at its
		// low alpha from the first frame.
		ResetFade();
		if (autoPlay)
		{
			PlayFade();
		}
	}
	
	private IEnumerator FadeCoroutine()
	{
		// Revert lookup
		bool revertNow = playRevert;
		
		Hashtable options = new Hashtable();
			// A revert swaps from and to, so the tween plays the same range backward with the same
			// delay, time, loop and ease settings.
			options.Add("from", (revertNow) ? endTransparency : startTransparency);
			options.Add("to", (revertNow) ? startTransparency : endTransparency);
			options.Add("delay", delay);
			options.Add("time", time);
			options.Add("looptype", loopType);
			options.Add("easetype", easeType);
			// iTween calls OnFadeUpdate by name through a message on this game object, so renaming
			// that method stops every tween update.
			options.Add("onupdate", "OnFadeUpdate");
		
		// check if active in hierarchy before updating the ValueTo
		if (gameObject.activeInHierarchy)
		{
			iTween.ValueTo(gameObject, options);
		}
		else
		{
			// An inactive object cannot host the tween, so the end value is applied at once; the
			// started and completed events are still raised on the usual timing.
			OnFadeUpdate((revertNow) ? startTransparency : endTransparency);
		}

		// raise events
		if (revertNow)
		{
			RaiseEvent(FadeBehaviour.evFadeRevertStarted);
			RaiseEvent(fadeRevertStartedInvoker);
		}
		else
		{
			RaiseEvent(FadeBehaviour.evFadeStarted);
			RaiseEvent(fadeStartedInvoker);
		}
		
		// Completion is timed by the clock, not by the tween; with delay 0.5 and time 1 the
		// completed event fires about 1.6 seconds in, and the extra 0.1 keeps it after the final
		// tween update.
		yield return new WaitForSeconds(delay + time + 0.1f);
		
		// raise events
		if (revertNow)
		{
			RaiseEvent(FadeBehaviour.evFadeRevertCompleted);
			RaiseEvent(fadeRevertCompletedInvoker);
		}
		else
		{
			RaiseEvent(FadeBehaviour.evFadeCompleted);
			RaiseEvent(fadeCompletedInvoker);
		}
	}
	
	private void OnFadeUpdate(float newValue)
	{
		// iTween fix "Colors can only be set in their entirety"
		var imageEffects = gameObject.GetComponentsInChildren<ImageEfxBehaviour>(true);
		foreach (var i in imageEffects)
		{
			i.fade = newValue;
		}
		
		// UnityEngine.Image fix
		var images = gameObject.GetComponentsInChildren<Image>(true);
		foreach (var i in images)
		{
			// Color is a struct, so it is copied, its alpha changed and the whole value assigned
			// back; setting only the alpha on the property would not compile.
			var c = i.color;
			c.a = newValue;
			i.color = c;
		}
		
		// UnityEngine.Text fix
		var texts = gameObject.GetComponentsInChildren<Text>(true);
		foreach (var i in texts)
		{
			var c = i.color;
			c.a = newValue;
			i.color = c;
		}

		// true when has alpha and false when has not alpha
		myComponent.visibleSelf = !Mathf.Approximately(newValue, 0f);
	}

	private string GetFadeDescription()
	{
		string fadeDesc = string.Empty;
		switch (fadeType)
		{
			case FadeBehaviour.FadeType.IN:
				// The description shows percentages; a transparency of 0.25 reads as "[25% ->
				// 100%]" for IN.
				fadeDesc = "[" + transparency * 100f + "% -> 100%]";
				break;
			
			case FadeBehaviour.FadeType.OUT:
				fadeDesc = "[100% -> " + transparency * 100f + "%]";
				break;
		}
		
		return fadeDesc;
	}

	/// <summary>
	/// FadeType enum for IN or OUT types
	/// </summary>
	public enum FadeType
	{
		IN, OUT
	}

	/// <summary>
	/// Plugin name
	/// </summary>
	public override string name
	{
		get { return "Fade"; }
	}
	
	/// <summary>
	/// Plugin description
	/// </summary>
	public override string description
	{
		get
		{
			return GetFadeDescription();
		}
	}
	
	/// <summary>
	/// <para>* This method is automatically called on Reset mode. *</para>
	/// <para>A list of <b>actions</b> as the Dictionary { key: action name, value: action method }.</para>
	/// </summary>
	public override Dictionary<string, Action> actionsList
	{
		get
		{
			// The action list is built on first read and cached, so the names here must match the
			// SuperTriggerAction names above.
			return _actionsList ?? (_actionsList = new Dictionary<string, Action>()
				{
					{ FadeBehaviour.playFadeActionName, PlayFade },
					{ FadeBehaviour.resetFadeActionName, ResetFade },
					{ FadeBehaviour.revertFadeActionName, RevertFade }
				});
		}
	}
	
	/// <summary>
	/// <para>* This method is automatically called on Reset mode. *</para>
	/// <para>A list of <b>events</b> as the Dictionary { key: event name, value: custom EventHandler }.</para>
	/// </summary>
	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get
		{
			// Entries hold null handlers; the dictionary only lists the event names, which must
			// equal the ev strings the coroutine raises.
			return _eventsList ?? (_eventsList = new Dictionary<string, EventHandler<EventArgs>>()
				{
					{ FadeBehaviour.evFadeStarted, null },
					{ FadeBehaviour.evFadeCompleted, null },
					{ FadeBehaviour.evFadeRevertStarted, null },
					{ FadeBehaviour.evFadeRevertCompleted, null },
				});
		}
	}
}
