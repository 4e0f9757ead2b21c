/*
 * Shakes its component's game object in scale, rotation or position through iTween when the Punch
 * action fires. Punch starts PunchCoroutine, which picks the tween from type, raises the started
 * event, waits out delay plus time plus a small margin, then raises the completed event. The four
 * properties set the tween on the next punch, and the action and event tables expose Punch and
 * both events to the trigger system by name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class PunchBehaviour : BaseBehaviour
{
	#region Constant Definitions
	private const string typePropertyName				= "Type";
	private const string typePropertyDesc				= "Description for the <b>Type</b> property.";
	private const string offsetPropertyName				= "Offset";
	private const string offsetPropertyDesc				= "Description for the <b>Offset</b> property.";
	private const string delayPropertyName				= "Delay";
	private const string delayPropertyDesc				= "Description for the <b>Delay</b> property.";
	private const string timePropertyName				= "Time";
	private const string timePropertyDesc				= "Description for the <b>Time</b> property.";
	private const string punchActionName				= "Punch";
	private const string punchActionDesc				= "Fires the configured punch animation.";
	private const string animationStartedEventName		= "Animation Started";
	private const string animationStartedEventDesc		= "Description for the <b>Animation Started</b> event.";
	private const string animationCompletedEventName	= "Animation Completed";
	private const string animationCompletedEventDesc	= "Description for the <b>Animation Completed</b> event.";
	#endregion
	
	#region Member Variables
	[HideInInspector]
	[SerializeField]
	private Type _type								= Type.SCALE;
	[HideInInspector]
	[SerializeField]
	private Vector2 _amount							= Vector2.one * 0.25f;
	[HideInInspector]
	[SerializeField]
	private float _delay							= 0f;
	[HideInInspector]
	[SerializeField]
	private float _time								= 0.5f;
	#endregion
	
	#region Auxiliary Class Definitions
	public enum Type
	{
		SCALE,
		ROTATION,
		POSITION,
	}
	#endregion
	
	#region Behaviour Triggering Definitions
	[SuperTriggerProperty(typePropertyName, typePropertyDesc)]
	public Type type
	{
		get { return _type; }
		set { _type = value;}
	}
	
	[SuperTriggerProperty(offsetPropertyName, offsetPropertyDesc)]
	public Vector2 amount
	{
		get { return _amount; }
		set { _amount = value;}
	}
	
	[SuperTriggerProperty(delayPropertyName, delayPropertyDesc)]
	public float delay
	{
		get { return _delay; }
		set { _delay = value;}
	}
	
	[SuperTriggerProperty(timePropertyName, timePropertyDesc)]
	public float time
	{
		get { return _time; }
		set { _time = value;}
	}
	
	/// <summary>
	/// Backing delegate for the started event, passed to RaiseEvent directly.
	/// </summary>
	private EventHandler<EventArgs> animationStartedInvoker;
	[SuperTriggerEvent(animationStartedEventName, animationStartedEventDesc)]
	public event EventHandler<EventArgs> animationStartedEvent
	{
		add{ animationStartedInvoker += value; }
		remove{ animationStartedInvoker -= value; }
	}
	
	private EventHandler<EventArgs> animationCompletedInvoker;
	[SuperTriggerEvent(animationCompletedEventName, animationCompletedEventDesc)]
	public event EventHandler<EventArgs> animationCompletedEvent
	{
		add{ animationCompletedInvoker += value; }
		remove{ animationCompletedInvoker -= value; }
	}
	
	[SuperTriggerAction( punchActionName, punchActionDesc )]
	public void Punch()
	{
		// Each call starts a separate coroutine, so rapid calls overlap their tweens and events.
		StartCoroutine( PunchCoroutine() );
	}
	#endregion
	
	#region Unity Functions
	protected void Awake()
	{
		base.Awake();
	}
	
	protected void Start()
	{
	}

	private IEnumerator PunchCoroutine()
	{
		// ERROR: Attempted to start up an iTweens Coroutine on a deactivated object
		if( !myComponent.gameObject.activeInHierarchy )
			yield break;

		switch( type )
		{
		case Type.SCALE:
			iTween.PunchScale( myComponent.gameObject, iTween.Hash( "x", amount.x, "y", amount.y,"delay", delay, "time", time ) );
			break;
		case Type.ROTATION:
			// The x component is the angle about the z axis; y is ignored.
			iTween.PunchRotation( myComponent.gameObject, iTween.Hash( "z", amount.x,"delay", delay, "time", time ) );
			break;	
		case Type.POSITION:
			iTween.PunchPosition( myComponent.gameObject, iTween.Hash( "x", amount.x, "y", amount.y,"delay", delay, "time", time ) );
			break;
		}
		
		// Each event is raised twice: once by name for the trigger tables and once through the
		// subscribed delegate.
		RaiseEvent( animationStartedEventName );
		RaiseEvent( animationStartedInvoker ); // inherithed
		
		// Waits through the whole tween plus 0.1 s, e.g. 0 + 0.5 + 0.1 = 0.6 s with the defaults.
		yield return new WaitForSeconds( delay + time + 0.1f );
		
		RaiseEvent( animationCompletedEventName );
		RaiseEvent( animationCompletedInvoker ); // inherithed
	}
	#endregion
	
	#region BaseBehaviour Functions
	#region Setup
	public override string name
	{
		get { return punchActionName; }
	}
	
	public override string description
	{
		get { return GetDescription(); }
	}
	
	/// <summary>
	/// Builds the editor label from the type's localized name and offset, e.g. "[Scale: 0.25,
	/// 0.25]" with the defaults.
	/// </summary>
	private string GetDescription()
	{
		string desc = string.Empty;
		
		switch( type )
		{
		case Type.SCALE:
			desc = "[" + TextManager.GetText( "Scale" ) + ": " + amount.x.ToString( "G" ) + ", " + amount.y.ToString( "G" ) + "]";
			break;
		case Type.ROTATION:
			// Only x is shown, matching the single angle used by the rotation tween.
			desc = "[" + TextManager.GetText( "Rotation" ) + ": " + amount.x.ToString( "G" ) + "]";
			break;
		case Type.POSITION:
			desc = "[" + TextManager.GetText( "Position" ) + ": " + amount.x.ToString( "G" ) + ", " + amount.y.ToString( "G" ) + "]";
			break;
		}
		
		return desc;
	}
	#endregion
	
	#region Triggering
	public override Dictionary<string, Action> actionsList
	{
		get 
		{
			if( _actionsList == null )
			{
				// Built once; the key must match the action name the trigger system uses to call
				// Punch.
				_actionsList = new Dictionary<string, Action>()
				{
					{ punchActionName, Punch }
				};
			}
			
			return _actionsList;
		}
	}
	
	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get 
		{
			if( _eventsList == null )
			{
				// Keys are registered with null handlers.
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>()
				{
					{ animationStartedEventName, null },
					{ animationCompletedEventName, null }
				};
			}
			
			return _eventsList;
		}
	}
	#endregion
	
	#region Dependencies
	/// <summary>
	/// Points auto-triggering at Punch by reflection; the delegate's Method.Name yields "Punch".
	/// </summary>
	public override SuperTriggerDataSource GetAutotriggerActionSource()
	{
		SuperTriggerDataSource tds = new SuperTriggerDataSource();
		
		tds.obj = this;
		tds.key = (new Action( Punch )).Method.Name;
		tds.reflectionType = SuperTriggerReflectionType.METHOD;
		
		return tds;
	}
	#endregion
	#endregion
}
