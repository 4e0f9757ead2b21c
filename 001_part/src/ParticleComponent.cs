/*
 * Turns the particle systems on one hosted GameObject into a component with two actions, play and
 * stop, and two events, played and stopped. The hosted object and the include-children flag are
 * tagged properties. actionsList and eventsList register the actions and events under the same
 * names that their attributes use. SetObject swaps in a new object under container3D. Play and
 * Stop look up the ParticleSystem components on theObject at call time, so theObject must be set
 * before either action runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ParticleComponent : BaseComponent
{
    #region Exposed Methods

    #region Particle

    [SuperTriggerPropertyAttribute(theObjectPropertyName, theObjectPropertyDesc)]
    public GameObject theObject
    {
        get { return _theObject; }
        set { _theObject = value; }
    }

    [SuperTriggerPropertyAttribute(includeChildrenPropertyName, includeChildrenPropertyDesc)]
    public bool includeChildren
    { 
        get { return _includeChildren; }
        set { _includeChildren = value; }
    }

    #endregion
    
    #region Actions
    
    /// <summary>
    /// Play the particle.
    /// </summary>
    [SuperTriggerActionAttribute(playParticleAnimationActionName, playParticleAnimationActionDesc)]
    public void PlayParticleAnimation()
    {
        // GetComponents searches only theObject itself. Particle systems on its children are
        // reached only through the includeChildren flag passed to Play. If theObject has no
        // ParticleSystem, nothing plays, but the access event and both events below still fire.
        ParticleSystem[] particleSystems = theObject.GetComponents<ParticleSystem>();

        foreach(ParticleSystem ps in particleSystems)
        {
            // With includeChildren true, Unity's Play(withChildren) also starts the particle
            // systems on the children of each system's GameObject.
            ps.Play(includeChildren);
        }

		// Only Play reports COMPLETED to TriggerAccessEvent. Stop raises its events without any
		// access report.
		TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);

        // The event is raised twice: once by its registered name, then through the delegate that
        // subscribers added via particlePlayedEvent.
        this.RaiseEvent(ParticleComponent.evParticlePlayed);
        this.RaiseEvent(particlePlayedInvoker);
    }

    /// <summary>
    /// Stop the particle.
    /// </summary>
    [SuperTriggerActionAttribute(stopParticleAnimationActionName, stopParticleAnimationActionDesc)]
    public void StopParticleAnimation() 
    {
        // Stop uses the same lookup on theObject alone as Play. Stop(includeChildren) carries the
        // stop down to child systems in the same way.
        ParticleSystem[] particleSystems = theObject.GetComponents<ParticleSystem>();

        foreach(ParticleSystem ps in particleSystems) 
        {
            ps.Stop(includeChildren);
        }

        this.RaiseEvent(ParticleComponent.evParticleStopped);
        this.RaiseEvent(particleStoppedInvoker);
    }


    #endregion

    #endregion Exposed Methods

    #region Exposed Events

    #region Particle

    /// <summary>
    /// These public static copies of the private name constants are the keys that eventsList
    /// registers, so code outside the class can name the events.
    /// </summary>
    public static readonly string evParticlePlayed = particlePlayedEventName;
    public static readonly string evParticleStopped = particleStoppedEventName;

    /// <summary>
    /// The custom add and remove accessors route subscriptions into the private invoker field,
    /// which PlayParticleAnimation passes to RaiseEvent.
    /// </summary>
    [SuperTriggerEventAttribute(particlePlayedEventName, particlePlayedEventDesc)]
    public event EventHandler<EventArgs> particlePlayedEvent
    {
        add	{ particlePlayedInvoker += value;}
        remove	{ particlePlayedInvoker -= value;}
    }

    [SuperTriggerEventAttribute(particleStoppedEventName, particleStoppedEventDesc)]
    public event EventHandler<EventArgs> particleStoppedEvent
    {
        add	{ particleStoppedInvoker += value;}
        remove	{ particleStoppedInvoker -= value;}
    }
    #endregion Particle

    #endregion Exposed Events

    #region Exposable Names

    #region Particle

    /// <summary>
    /// Each Name constant is both the attribute label and the dictionary key in actionsList or
    /// eventsList. Changing one changes the key that callers must look up.
    /// </summary>
    private const string theObjectPropertyName = "The Object";
    private const string theObjectPropertyDesc = @"Description for the <b>The Object</b> property.";

    private const string includeChildrenPropertyName = "Include Children";
    private const string includeChildrenPropertyDesc = @"Description for the <b>Include Children</b> property.";

    private const string playParticleAnimationActionName = "Play Particle Animation";
    private const string playParticleAnimationActionDesc = @"Plays all the particle systems attached to the object.";

    private const string stopParticleAnimationActionName = "Stop Particle Animation";
    private const string stopParticleAnimationActionDesc = @"Stops all the particle systems attached to the object.";

    private const string particlePlayedEventName = "Particle Started";
    private const string particlePlayedEventDesc = @"The particle system has started.";
        
    private const string particleStoppedEventName = "Particle Stopped";
    private const string particleStoppedEventDesc = @"The particle system has stopped.";
        

    #endregion Particle

    #endregion Exposable Names

    #region Fields

    /// <summary>
    /// The field is serialized but hidden from the inspector. It is edited only through the tagged
    /// theObject property.
    /// </summary>
    [HideInInspector][SerializeField]
	private GameObject _theObject;

    private EventHandler<EventArgs> particlePlayedInvoker;
    private EventHandler<EventArgs> particleStoppedInvoker;

    #endregion Fields

    #region Engine

    protected override void Awake() 
    {
        base.Awake();
    }

    protected override void Start () 
    {
        base.Start();
    }

    #endregion Engine

    #region componentHooks

    /// <summary>
    /// The current object is destroyed at once with DestroyImmediate before the new one is stored.
    /// The component therefore hosts at most one object at a time.
    /// </summary>
    public void SetObject(GameObject newObject)
    {
        if(theObject != null){
            GameObject.DestroyImmediate(theObject);
        }

        theObject 						= newObject;
        // container3D must be assigned before this call. The new object becomes its child, sits at
        // the container's origin, and its transform is passed to ChangeLayersRecursively.
        theObject.transform.parent 		= container3D.transform;
        theObject.transform.localPosition = Vector3.zero;
		ChangeLayersRecursively(theObject.transform);
    }

    public GameObject container3D;

    /// <summary>
    /// Defaults to true, so Play and Stop reach child particle systems unless the flag is cleared.
    /// </summary>
    [SerializeField][HideInInspector]
    bool _includeChildren = true;

    public override void Reset()
    {
        base.Reset();
    }

    public override string name
    {
        get { return "Particle"; }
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

    /// <summary>
    /// Returns a one-element array holding the hosted object, or an empty array when none is set.
    /// It never returns null.
    /// </summary>
    public override GameObject[] GetChildren()
	{
        if(theObject != null)
        {
            return new GameObject[] { theObject };
        }
        else
        {
            return new GameObject[] { };
        }
    }

    protected override void HideColliders_Child()
    {
    }

    /// <summary>
    /// Visibility is applied to the whole container3D, so the hosted object is shown or hidden
    /// along with it.
    /// </summary>
    protected override void HideMeshes()
    {
        container3D.SetActive(visibleInHierarchy);
    }
    #endregion

    #region IActionTrigger

    public override Dictionary<string, Action> actionsList 
    {
        get
        { 
            // The dictionary is built on first access and cached in _actionsList. It copies the
            // base actions and then adds play and stop. A name that already exists in the base
            // dictionary would make the collection initializer's Add throw.
            if (_actionsList == null)
                _actionsList = new Dictionary<string, Action> (base.actionsList) { 
                    { playParticleAnimationActionName,   PlayParticleAnimation  },
                    { stopParticleAnimationActionName,   StopParticleAnimation  },
                };
            return _actionsList;
        }
    }

    #endregion IActionTrigger

    #region IEventProvider

    public override Dictionary<string, EventHandler<EventArgs>> eventsList 
    {
        get
        { 
            // Both events are registered with null values. The keys list which event names this
            // component offers.
            if (_eventsList == null)
                _eventsList = new Dictionary<string, EventHandler<EventArgs>> (base.eventsList) { 
                    { ParticleComponent.evParticlePlayed,    null  },
                    { ParticleComponent.evParticleStopped,   null  },
                };
            return _eventsList;
        }
    }

    #endregion IEventProvider
}
