/*
 * Plays its assigned clip as a sound effect through AudioManager and raises the Played SFX event
 * each time. Awake gives each instance a fresh GUID, which is used as the key for Play, so
 * OnDisable stops only the sound started under that key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SFXBehaviour : BaseBehaviour
{
	#region Constant Definitions
	private const string audioClipPropertyName			= "Audio Clip";
	private const string audioClipPropertyDesc			= "Description for the <b>Audio Clip</b> property.";
	private const string volumePropertyName				= "Volume";
	private const string volumePropertyDesc				= "Description for the <b>Volume</b> property.";
	private const string playSFXActionName				= "Play SFX";
	private const string playSFXActionDesc				= "Description for the <b>Play SFX</b> action.";
	private const string playedSFXEventName				= "Played SFX";
	private const string playedSFXEventDesc				= "Description for the <b>Played SFX</b> event.";
	#endregion
	
	#region Static Member Variables
	/// <summary>
	/// Same string as playedSFXEventName; it keys both the event table and the named RaiseEvent.
	/// </summary>
	public static readonly string evPlayedSFX			= "Played SFX";
	#endregion

	#region Member Variables
	[HideInInspector]
	[SerializeField]
	private AudioClip _audioClip					= null;
	[SerializeField]
	[HideInInspector]
	private float _volume							= 1f;
	/// <summary>
	/// Per-instance key created in Awake, so PlaySFX must not run before Awake.
	/// </summary>
	private string guid;
	#endregion
	
	#region Behaviour Triggering Definitions
	[SuperTriggerProperty(audioClipPropertyName, audioClipPropertyDesc)]
	public AudioClip audioClip
	{
		get { return _audioClip; }
		set { _audioClip = value;}
	}
	
	[SuperTriggerProperty(volumePropertyName, volumePropertyDesc)]
	public float volume
	{
		get { return _volume; }
		set { _volume = value;}
	}
	
	private EventHandler<EventArgs> playedSFXInvoker;
	[SuperTriggerEvent(playedSFXEventName, playedSFXEventDesc)]
	public event EventHandler<EventArgs> playedSFXEvent
	{
		add{ playedSFXInvoker += value; }
		remove{ playedSFXInvoker -= value; }
	}
	
	[SuperTriggerAction( playSFXActionName, playSFXActionDesc )]
	public void PlaySFX()
	{
		// Events below are raised straight after the call, without waiting for playback.
		AudioManager.instance.Play( guid, volume, audioClip, AudioManager.SoundType.SFX );

		RaiseEvent( evPlayedSFX );
		RaiseEvent( playedSFXInvoker );
	}
	#endregion

	#region Unity Functions
	protected void Awake()
	{
		base.Awake();
		guid = Guid.NewGuid().ToString();
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
		// Stopping by this instance's key leaves sounds started by other instances playing.
		AudioManager.instance.Stop( guid );
	}
	#endregion

	/// <summary>
	/// Shows the clip and volume as a percentage, e.g. volume 0.8 gives "[clip: 80%]", or a
	/// lowercased localized "Empty" when no clip is set.
	/// </summary>
	private string GetSFXDescription()
	{
		string desc = "";

		if( audioClip != null )
			desc = "[" + audioClip.name + ": " + (this.volume * 100) + "%]";
		else
			desc = "[" + TextManager.GetText("Empty").ToLower() + "]";

		return desc;
	}
	
	#region BaseBehaviour Functions
	#region Setup
	public override string name
	{
		get { return "SFX"; }
	}
	
	public override string description
	{
		get { return GetSFXDescription(); }
	}
	#endregion
	
	#region Triggering
	public override Dictionary<string, Action> actionsList
	{
		get 
		{
			if( _actionsList == null )
			{
				_actionsList = new Dictionary<string, Action>()
				{
					{playSFXActionName, PlaySFX}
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
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>()
				{
					{evPlayedSFX, null}
				};
			}
			
			return _eventsList;
		}
	}
	#endregion
	
	#region Dependencies
	public override SuperTriggerDataSource GetAutotriggerActionSource()
	{
		SuperTriggerDataSource tds = new SuperTriggerDataSource();
		
		tds.obj = this;
		// The delegate's Method.Name yields "PlaySFX" for the reflection lookup.
		tds.key = (new Action( PlaySFX )).Method.Name;
		tds.reflectionType = SuperTriggerReflectionType.METHOD;
		
		return tds;
	}
	#endregion
	#endregion
}
