/*
 * Common base for behaviours attached to a component's GameObject. Subclasses supply a name and
 * may override the description, the lifecycle hooks and GetAutotriggerActionSource. In Awake, a
 * configured autotriggerEventSource is wired to the subclass's action source by adding and setting
 * up a SuperTriggerBehaviour, and myComponent finds and caches the sibling BaseComponent.
 */
using UnityEngine;

//////////////////////////////////////////////////////////////////////
// Base Behaviour
//////////////////////////////////////////////////////////////////////

public abstract class BaseBehaviour : ActionReceiver
{
    private const string identifierPropertyName = "Behaviour Identifier";
    private const string identifierPropertyDesc = "Description for the <b>Behaviour Identifier</b> property.";
	public SuperTriggerDataSource autotriggerEventSource;

    private BaseComponent _myComponent;

    public abstract string name { get; }

    //////////////////////////////////////////
    // PROPERTIES
    //////////////////////////////////////////
    [HideInInspector]
    [SerializeField]
    private string _identifier = string.Empty;

    [SuperTriggerProperty(identifierPropertyName, identifierPropertyDesc)]
    public string identifier
    {
        get
        {
            return _identifier;
        }
        set
        {
            _identifier = value;
        }
    }

    public virtual string description
    {
        get
        {
            return string.Empty;
        }
    }

    public virtual void OnAdd()
    {

    }

    public virtual void OnDestroying()
    {
    }

	public virtual void OnCluster()
	{
	}

	public virtual SuperTriggerDataSource GetAutotriggerActionSource()
	{
		return null;
	}

	protected virtual void Awake()
	{
		// Wiring needs an event source with an object and a key, and a non-null action source; the
		// base returns null, so subclasses that don't override it get no trigger.
		if (autotriggerEventSource != null && autotriggerEventSource.obj != null && !string.IsNullOrEmpty(autotriggerEventSource.key))
		{
			SuperTriggerDataSource actionSource = GetAutotriggerActionSource();
			if (actionSource != null)
			{
				SuperTriggerBehaviour trigger = myComponent.gameObject.AddComponent<SuperTriggerBehaviour>();
				trigger.OnAdd();
				trigger.SetTrigger(autotriggerEventSource, actionSource);
			}
		}
	}

	public BaseComponent myComponent
	{
		get
		{
			// The lookup repeats on every read while it finds nothing.
			if (_myComponent == null)
			{
				_myComponent = this.gameObject.GetComponent<BaseComponent>();
			}
			return _myComponent;
		}
	}
}
