/*
 * Shows a textured quad over its parent component as a repeating gesture hint, and exposes its
 * settings and actions to the trigger system through attributes. Start builds the quad once and
 * makes it fully transparent. While the interaction is active, Update counts seconds and calls
 * Play every delay seconds. Play starts a chain of Invoke callbacks: fade in over fadeTime, run
 * the tap, swipe or curve animation for time seconds, fade out over fadeTime, then restore the
 * quad's position, scale and rotation. The curve case is driven frame by frame from Update through
 * the shared shouldPlayCurve flag.
 */
using UnityEngine;







[System.Serializable]
public class HintBehaviour : BaseBehaviour{
	public enum InteractionType{
		TAP				=	0,
		SWIPE			=	1,
        CURVE           =   2,
	}
    private const string interactionTypePropertyName = "Interaction Type";
    private const string interactionTypePropertyDesc = "Description for the <b>Interaction Type</b> property.";
    [SerializeField]
	[HideInInspector]
	private InteractionType _interactionType;
    [SuperTriggerProperty(interactionTypePropertyName, interactionTypePropertyDesc)]
    public InteractionType interactionType{
		get{ return _interactionType; }
		set{ _interactionType = value;}
	}
	
	/// <summary>
	/// Read only in Start, where it becomes the main texture of the quad's material, so later
	/// changes do not show on a quad that already exists.
	/// </summary>
	[HideInInspector]
	public Texture texture;
    private const string sizePropertyName = "Size";
    private const string sizePropertyDesc = "Description for the <b>Size</b> property.";
    [HideInInspector]
	[SerializeField]
	private Vector2 _size = Vector2.zero;
    [SuperTriggerProperty(sizePropertyName, sizePropertyDesc)]
    public Vector2 size{
		get{ return _size;}
		set{ _size = value;}
	}
    private const string posPropertyName = "Position";
    private const string posPropertyDesc = "Description for the <b>Position</b> property.";
    [HideInInspector]
	[SerializeField]
	private Vector2 _pos = Vector2.zero;
    [SuperTriggerProperty(posPropertyName, posPropertyDesc)]
    public Vector2 pos{
		get{ return _pos;}
		set{ _pos = value;}
	}
    private const string delayPropertyName = "Delay";
    private const string delayPropertyDesc = "Description for the <b>Delay</b> property.";
    [HideInInspector]
	[SerializeField]
	private float _delay = 5F;
    [SuperTriggerProperty(delayPropertyName, delayPropertyDesc)]
    public float delay{
		get{ return _delay;}
		set{ _delay = value;}
	}
    private const string timePropertyName = "Time";
    private const string timePropertyDesc = "Description for the <b>Time</b> property.";
    [SerializeField]
	[HideInInspector]
	private float _time = 1F;
    [SuperTriggerProperty(timePropertyName, timePropertyDesc)]
    public float time{
		get{ return _time; }
		set{ _time = value;}
	}
	
	[HideInInspector]
	public float currentTime;
    private const string fadeTimePropertyName = "Fade Time";
    private const string fadeTimePropertyDesc = "Description for the <b>Fade Time</b> property.";
    [HideInInspector]
	[SerializeField]
	private float _fadeTime = 0.1F;
    [SuperTriggerProperty(fadeTimePropertyName, fadeTimePropertyDesc)]
    public float fadeTime{
		get{ return _fadeTime;}
		set{ _fadeTime = value;}
	}
	
	public enum Orientation{
		TOTOP			=	0,
		TODOWN			=	1,
		TOLEFT			=	2,
		TORIGHT			=	3,
		CUSTOM			=	4
	}
    private const string orientationPropertyName = "Orientation";
    private const string orientationPropertyDesc = "Description for the <b>Orientation</b> property.";
    [SerializeField]
	[HideInInspector]
	private Orientation _orientation = Orientation.TORIGHT;
    [SuperTriggerProperty(orientationPropertyName, orientationPropertyDesc)]
    public Orientation orientation{
		get{ return _orientation; }
		set{ _orientation = value; }
	}
    private const string easeTypePropertyName = "Ease Type";
    private const string easeTypePropertyDesc = "Description for the <b>Ease Type</b> property.";
    [SerializeField]
	[HideInInspector]
	private iTween.EaseType _easeType = iTween.EaseType.easeInOutQuad;
    [SuperTriggerProperty(easeTypePropertyName, easeTypePropertyDesc)]
    public iTween.EaseType easeType{
		get{ return _easeType; }
		set{ _easeType = value;}
	}

    private const string distancePropertyName = "Distance";
    private const string distancePropertyDesc = "Description for the <b>Distance</b> property.";
    [HideInInspector]
	[SerializeField]
	private float _distance = 100F;
    [SuperTriggerProperty(distancePropertyName, distancePropertyDesc)]
    public float distance{
		get{ return _distance; }
		set{ _distance = value;}
	}
    private const string customDirPropertyName = "Custom Direction";
    private const string customDirPropertyDesc = "Description for the <b>Custom Direction</b> property.";
    [HideInInspector]
	[SerializeField]
	private Vector2 _customDir = Vector2.zero;
    [SuperTriggerProperty(customDirPropertyName, customDirPropertyDesc)]
    public Vector2 customDir{
		get{ return _customDir; }
		set{ _customDir = value;}
	}

    private const string spaceCurveXPropertyName = "Space Curve X";
    private const string spaceCurveXPropertyDesc = "Description for the <b>Space Curve X</b> property.";
    [SerializeField]
	[HideInInspector]
	private AnimationCurve _spaceCurveX = new AnimationCurve();
    [SuperTriggerProperty(spaceCurveXPropertyName, spaceCurveXPropertyDesc)]
    public AnimationCurve spaceCurveX{
		get{ return _spaceCurveX; }
		set{ _spaceCurveX = value;}
	}

    private const string spaceCurveYPropertyName = "Space Curve Y";
    private const string spaceCurveYPropertyDesc = "Description for the <b>Space Curve Y</b> property.";
    [SerializeField]
	[HideInInspector]
	private AnimationCurve _spaceCurveY = new AnimationCurve();
    [SuperTriggerProperty(spaceCurveYPropertyName, spaceCurveYPropertyDesc)]
    public AnimationCurve spaceCurveY{
		get{ return _spaceCurveY; }
		set{ _spaceCurveY = value;}
	}

    private const string startActivePropertyName = "Start Active";
    private const string startActivePropertyDesc = "Description for the <b>Start Active</b> property.";
    [HideInInspector]
	[SerializeField]
	private bool _startActive = true;
    [SuperTriggerProperty(startActivePropertyName, startActivePropertyDesc)]
    public bool startActive{
		get{ return _startActive; }
		set{ _startActive = value;}
	}
	
	/// <summary>
	/// Created in Start and parented to myComponent's transform; every later step animates or
	/// resets this object.
	/// </summary>
	private GameObject quad;
	private bool isInteractionActive;
	/// <summary>
	/// Set when a CURVE animation begins and cleared in OnAnimationComplete; while it is set,
	/// Update moves the quad each frame.
	/// </summary>
	private bool shouldPlayCurve = false;
    private const string resetTimeActionName = "Reset Time";
    private const string resetTimeActionDesc = "Description for the <b>Reset Time</b> action.";
    [SuperTriggerAction(resetTimeActionName, resetTimeActionDesc)]
    public void ResetTime(){
		currentTime = 0;
		
		HintBehaviour[] hints = FindObjectsOfType(typeof(HintBehaviour)) as HintBehaviour[];
		foreach(HintBehaviour hint in hints){
			hint.currentTime = 0;
		}
	}
    private const string activateInteractionActionName = "Activate Interaction";
    private const string activateInteractionActionDesc = "Description for the <b>Activate Interaction</b> action.";
    [SuperTriggerAction(activateInteractionActionName, activateInteractionActionDesc)]
    public void ActivateInteraction(){
		isInteractionActive = true;
	}
    private const string deactivateInteractionActionName = "Deactivate Interaction";
    private const string deactivateInteractionActionDesc = "Description for the <b>Deactivate Interaction</b> action.";
    [SuperTriggerAction(deactivateInteractionActionName, deactivateInteractionActionDesc)]
    public void DeactivateInteraction(){
		isInteractionActive = false;
	}

    Shader shaderTransparentTint {
        get {
            return Shader.Find("zalveDor/Unlit/TransparentTint");
        }
    }
		
	void Awake(){
        base.Awake();
	}

	// Use this for initialization
	void Start () {
		// Start must run before any cycle, because Update, Play and the callbacks all use quad.
		quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		Destroy(quad.GetComponent<Collider>());
		quad.name = "_interactionPoint";
		
		quad.transform.parent = myComponent.transform;
		// Offsets the quad along z by -20 from its parent; every later position reset uses the
		// same value.
		quad.transform.localPosition = new Vector3(pos.x, pos.y, -20);
		// Dividing by the parent's lossy scale makes the quad's world size equal to size: size
		// (200, 100) under a lossy scale of (2, 2) gives a local scale of (100, 50).
		quad.transform.localScale = Vector3.Scale(new Vector3(size.x, size.y, 1), new Vector3(1/myComponent.transform.lossyScale.x, 1/myComponent.transform.lossyScale.y, 1));
		quad.transform.eulerAngles = Vector3.zero;
		
		Material mat = new Material(shaderTransparentTint);
		
		mat.mainTexture = texture;
		
		quad.GetComponent<Renderer>().sharedMaterial = mat;
		// Sets the quad's alpha to 0 at once, so the hint stays invisible until the first Play
		// fades it in.
		iTween.FadeUpdate(quad, 0, 0);
		
		isInteractionActive = startActive;
	}
	
	
	void Update () {
		if(!isInteractionActive) return;
		
		// currentTime counts only while active and restarts at 0 before Play, so in the curve case
		// it runs from about fadeTime to fadeTime + time.
		currentTime += Time.deltaTime;
		if(currentTime >= delay){
			currentTime = 0;
			Play();
		}
		
		if(shouldPlayCurve)
			quad.transform.localPosition = new Vector3(spaceCurveX.Evaluate(currentTime) * distance, spaceCurveY.Evaluate(currentTime) * distance, -20);
	}

	/// <summary>
	/// Start reads texture and size, so a call after Start only changes the scale applied by the
	/// next OnFadeOutComplete.
	/// </summary>
	public void SetTexture(Texture newTexture, UserData imageData){
		texture = newTexture;
		size = new Vector2(imageData.width, imageData.height);
	}
	
	void Play(){
		
		
		if(!gameObject.activeInHierarchy) return;
		iTween.FadeTo(quad, 1, fadeTime);
		
		Invoke("OnFadeInComplete", fadeTime);
	}
	
	void OnFadeInComplete(){
		if(!gameObject.activeInHierarchy) return;
		switch(interactionType){
		case InteractionType.TAP:
			// The shrink amount is taken from the scale at this call: a local scale of 2 loses 0.5
			// over time/2, then the delayed tween adds the same 0.5 back, ending at 2.
			iTween.ScaleAdd(quad, iTween.Hash("amount", quad.transform.localScale * -0.25f, "time", (time/2), "easetype", easeType));
			iTween.ScaleAdd(quad, iTween.Hash("amount", quad.transform.localScale * 0.25f, "delay", time/2, "time", time/2, "easetype", easeType));
			break;
		case InteractionType.SWIPE:
			Vector3 dir = Vector3.zero;
			
			switch(orientation){
			case Orientation.TORIGHT:
				dir = Vector3.right;
				break;
			case Orientation.TOLEFT:
				dir = Vector3.left;
				break;
			case Orientation.TOTOP:
				dir = Vector3.up;
				break;
			case Orientation.TODOWN:
				dir = Vector3.down;
				break;
			case Orientation.CUSTOM:
				// A zero customDir normalizes to the zero vector, so the swipe leaves the quad in
				// place.
				dir = customDir.normalized;
				break;
			default:
				break;
			}
			
			// MoveAdd moves relative to the current position: distance 100 with TOLEFT shifts the
			// quad by (-100, 0, 0).
			iTween.MoveAdd(quad, iTween.Hash("amount", distance * dir, "time", time, "easetype", easeType));
			break;
        case InteractionType.CURVE:
            shouldPlayCurve = true;
            break;
		default:
			break;
		}
		
		// Scheduled for every interaction type, so the fade out begins time seconds after the fade
		// in ends.
		Invoke("OnAnimationComplete", time);
	}
	
	void OnAnimationComplete(){
		if (!gameObject.activeInHierarchy)
			return;

        if (shouldPlayCurve)
            shouldPlayCurve = false;

		// Fades from wherever the quad is now; OnFadeOutComplete runs fadeTime seconds later, once
		// the fade has had its full duration.
		iTween.FadeTo(quad, 0, fadeTime);
		
		Invoke("OnFadeOutComplete", fadeTime);
	}
	
	/// <summary>
	/// Restores the position, scale and rotation that Start gave the quad, so the next cycle begins
	/// from the same state; this runs even when the object is inactive.
	/// </summary>
	void OnFadeOutComplete(){
        quad.transform.localPosition = new Vector3(pos.x, pos.y, -20);
		quad.transform.localScale = new Vector3(size.x / myComponent.transform.lossyScale.x, size.y / myComponent.transform.lossyScale.y, 1);
		quad.transform.eulerAngles = Vector3.zero;
	}
	
	void OnDrawGizmos(){
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.red;
		// Draws a red sphere of radius 32 at pos in this transform's space.
		Gizmos.DrawWireSphere(pos, 32);
	}
	
	
	/// <summary>
	/// Builds a localized label from TextManager keys: SWIPE with TOLEFT joins the texts for
	/// "Swipe" and "To Left" with a space, and any unlisted value returns an empty string.
	/// </summary>
	private string GetInteractionDescription(){
		
		string description = string.Empty;
		
		switch(interactionType){
		case InteractionType.TAP:
			description += TextManager.GetText("Touch");
			break;
		case InteractionType.CURVE:
			description += TextManager.GetText("Curve");
	        break;
		case InteractionType.SWIPE:
			description += TextManager.GetText("Swipe");
			
			switch(orientation){
			case Orientation.TORIGHT:
				description += " "+TextManager.GetText("To Right");
				break;
			case Orientation.TOLEFT:
				description += " "+TextManager.GetText("To Left");
				break;
			case Orientation.TOTOP:
				description += " "+TextManager.GetText("To Top");
				break;
			case Orientation.TODOWN:
				description += " "+TextManager.GetText("To Down");
				break;
			case Orientation.CUSTOM:
				description += " "+TextManager.GetText("Custom");
				break;
			default:
				break;
			}
			
			break;
		default:
			break;
		}
		
		return description;
    }

    public override string name {
        get {
            return "Hint";
        }
    }

    public override string description {
        get {
            return GetInteractionDescription();
        }
    }

    public override System.Collections.Generic.Dictionary<string, System.Action> actionsList {
        get {
            // Built once and cached; maps each action's display name to its method for the trigger
            // system.
            if (_actionsList == null) {
                _actionsList = new System.Collections.Generic.Dictionary<string, System.Action>() {
                    { resetTimeActionName, ResetTime },
                    { activateInteractionActionName, ActivateInteraction },
                    { deactivateInteractionActionName, DeactivateInteraction },
                };
            }

            return _actionsList;
        }
    }

    public override System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>> eventsList {
        get {
            // Cached empty dictionary, because this behaviour declares no events.
            if (_eventsList == null) {
                _eventsList = new System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>>(){
                };
            }

            return _eventsList;
        }
    }
}
