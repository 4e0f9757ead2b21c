/*
 * Sends one configurable analytics hit through AnalyticsEvents and lets the trigger and the hit's
 * values be wired to other components by reflection. Stored settings pick the hit type. Each
 * numeric field is either a stored literal or a public property read from an ActionReceiver held
 * in a fixed-size unifyDataSource array. Awake resolves the slot-0 event by name, and
 * OnEnable/OnDisable add and remove a handler on it, so a raised source event runs
 * TriggerAnalyticsHit. That method adds optional custom properties, fills shared context fields
 * and dispatches. EventSubscriptionData separately caches, for each source, the events and
 * properties tagged with SuperTrigger attributes, and merges new finds under stable indices.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Hit settings live in private serialized fields behind public properties and Set actions, so a
/// value set at runtime stays until the next hit reads it. The private enabled flag gates every
/// send, and triggerSource decides whether the event subscription, the Send Data action, or both
/// may start a hit.
/// </summary>
public class AnalyticsBehaviour : BaseBehaviour {
	/// <summary>
	/// Display titles and descriptions for the events and actions. Each pair has the same text as a
	/// SuperTriggerEvent or SuperTriggerAction attribute further down, and the attributes spell it
	/// out as literals, so a change to a title has to be made in both places to stay consistent.
	/// </summary>
	private const string analyticsEnabledEventName = "Analytics Enabled";
	private const string analyticsEnabledEventDesc = "Description for the <b>Analytics Enabled</b> event.";
	private const string analyticsDisabledEventName = "Analytics Disabled";
	private const string analyticsDisabledEventDesc = "Description for the <b>Analytics Disabled</b> event.";
	private const string analyticsSentEventName = "Analytics Dispatched";
	private const string analyticsSentEventDesc = "Description for the <b>Analytics Dispatched</b> event.";
	private const string enableUploadActionName = "Enable Upload";
	private const string enableUploadActionDesc = "Description for the <b>Enable Upload</b> action.";
	private const string disableUploadActionName = "Disable Upload";
	private const string disableUploadActionDesc = "Description for the <b>Disable Upload</b> action.";
	private const string sendAnalyticsNoneActionName = "Send Analytics Hit without parameter";
	private const string sendAnalyticsNoneActionDesc = "Description for the <b>Send Analytics Hit without parameter</b> action.";
	private const string sendAnalyticsStringActionName = "Send Analytics Hit with a String";
	private const string sendAnalyticsStringActionDesc = "Description for the <b>Send Analytics Hit with a String</b> action.";
	private const string sendAnalyticsIntActionName = "Send Analytics Hit with a Integer";
	private const string sendAnalyticsIntActionDesc = "Description for the <b>Send Analytics Hit with a Integer</b> action.";
	private const string sendAnalyticsFloatActionName = "Send Analytics Hit with a Float";
	private const string sendAnalyticsFloatActionDesc = "Description for the <b>Send Analytics Hit with a Float</b> action.";
	private const string sendDataActionName = "Send Analytics Data Set";
	private const string sendDataActionDesc = "Description for the <b>Send Analytics Data Set</b> action.";
	private const string setTransactionIdActionName = "Set Transaction Id Action Name";
	private const string setTransactionIdActionDesc = "Description for the <b>Set Transaction Id Action Name</b> action.";
	private const string setSKUActionName = "Set SKU Action Name";
	private const string setSKUActionDesc = "Description for the <b>Set SKU Action Name</b> action.";
	private const string setCurrencyCodeActionName = "Set Currency Code Action Name";
	private const string setCurrencyCodeActionDesc = "Description for the <b>Set Currency Code Action Name</b> action.";
	private const string setTargetActionName = "Set Target Action Name";
	private const string setTargetActionDesc = "Description for the <b>Set Target Action Name</b> action.";
	private const string setValueActionName = "Set Value Action Name";
	private const string setValueActionDesc = "Description for the <b>Set Value Action Name</b> action.";
	private const string setIntervalActionName = "Set Interval Action Name";
	private const string setIntervalActionDesc = "Description for the <b>Set Interval Action Name</b> action.";
	private const string setTaxActionName = "Set Tax Action Name";
	private const string setTaxActionDesc = "Description for the <b>Set Tax Action Name</b> action.";
	private const string setRevenueActionName = "Set Revenue Action Name";
	private const string setRevenueActionDesc = "Description for the <b>Set Revenue Action Name</b> action.";
	private const string setShippingActionName = "Set Shipping Action Name";
	private const string setShippingActionDesc = "Description for the <b>Set Shipping Action Name</b> action.";
	private const string setPriceActionName = "Set Price Action Name";
	private const string setPriceActionDesc = "Description for the <b>Set Price Action Name</b> action.";
	private const string setQuantityActionName = "Set Quantity Action Name";
	private const string setQuantityActionDesc = "Description for the <b>Set Quantity Action Name</b> action.";

	/// <summary>
	/// Selects what TriggerAnalyticsHit adds before sending. LITERAL sends only the stored fields
	/// plus context; UNIFY first reads the enabled custom properties from slots 1 to 4. The
	/// per-field flags such as valueIsLiteral are separate and apply in both modes.
	/// </summary>
	public enum DataSource : int {
		UNIFY = 0,
		LITERAL	= 1
	}

	/// <summary>
	/// EVENT lets only the subscribed source event start a hit, ACTION lets only the Send Data
	/// action in actionsList start one, and BOTH allows either; OnEnable, OnDisable and actionsList
	/// test against this.
	/// </summary>
	public enum TriggerSource : int {
		EVENT = 0,
		ACTION = 1,
		BOTH = 2
	}

	/// <summary>
	/// One slot of wiring: which ActionReceiver to read, which event key or property key on it, and
	/// a scale factor for numeric reads. Slot 0 is the triggering event, slots 1 to 4 are the
	/// custom properties, and slots 5 to 24 match AnalyticsParameterId values.
	/// </summary>
	[System.Serializable]
	public class UnifyDataSource {
		public ActionReceiver actionReceiver;
		/// <summary>
		/// -1 means nothing selected; ResetDataSource puts these three back to -1.
		/// </summary>
		public int eventSourceSelected = -1;
		public int targetEventSelected = -1;
		public int targetPropertySelected = -1;
		public string eventKey = string.Empty;
		public string propertyKey = string.Empty;
		public string sourceIdentifier = string.Empty;
		public string sourceType = string.Empty;
		public string eventName = string.Empty;
		public string propertyName = string.Empty;
		/// <summary>
		/// Numeric reads are multiplied by this, so 1 leaves a value unchanged. PRICE, TAX, REVENUE
		/// and SHIPPING reads in SendGenericLiteralAnalyticsData don't apply it.
		/// </summary>
		public float multiplier = 1.0f;
	}

	/// <summary>
	/// Caches, for each source object, the tagged events and properties found by reflection, plus
	/// subscriptions recorded as index pairs into those caches. The arrays are rebuilt rather than
	/// resized on every change.
	/// </summary>
	[System.Serializable]
	public class EventSubscriptionData {
		[System.Serializable]
		public class EventSourceData {
			public ActionReceiver actionReceiver;
			/// <summary>
			/// Holds a SourceType value as an int; it decides which of baseComponent or
			/// baseBehaviour GetSourceType and GetSourceIdentifier read.
			/// </summary>
			public int sourceType;
			public BaseComponent baseComponent;

			public enum SourceType : int {
				BASE_COMPONENT = 0,
				BASE_BEHAVIOUR = 1
			}

			public BaseBehaviour baseBehaviour;

			/// <summary>
			/// One tagged event: title and name both come from the attribute's name, and eventKey
			/// is the CLR event name, which is what a reflection lookup by name needs.
			/// </summary>
			[System.Serializable]
			public class EventReflectionData {
				public string eventName = string.Empty;
				public string eventTitle = string.Empty;
				public string eventKey = string.Empty;
				/// <summary>
				/// Position in the cache list when the entry was added. SubscriptionData stores
				/// this number, so it has to stay fixed for the entry's life.
				/// </summary>
				public int index = -1;
				public EventReflectionData(string title, string name, string key, int indexPosition) {
					this.eventName = name;
					this.eventTitle = title;
					this.eventKey = key;
					this.index = indexPosition;
				}

				/// <summary>
				/// Changes only the text fields; index is left alone so existing subscriptions keep
				/// pointing at this entry.
				/// </summary>
				public void SetParameters(string title, string name, string key) {
					this.eventName = name;
					this.eventTitle = title;
					this.eventKey = key;
				}
			}

			/// <summary>
			/// One tagged property: title and name come from the attribute, propertyKey is the CLR
			/// property name used for GetProperty lookups, and propertyType is its declared type.
			/// </summary>
			[System.Serializable]
			public class PropertyReflectionData {
				public string propertyName = string.Empty;
				public string propertyTitle = string.Empty;
				public string propertyKey = string.Empty;
				public System.Type propertyType;
				public int index = -1;
				public PropertyReflectionData(string title, string name, string key, System.Type type, int indexPosition) {
					this.propertyName = name;
					this.propertyTitle = title;
					this.propertyKey = key;
					this.propertyType = type;
					this.index = indexPosition;
				}

				public void SetParameters(string title, string name, string key) {
					this.propertyName = name;
					this.propertyTitle = title;
					this.propertyKey = key;
				}
			}

			/// <summary>
			/// Cache arrays, null until the first load; the private LoadEventSource replaces both
			/// together.
			/// </summary>
			public EventReflectionData[] eventReflectionData;
			public PropertyReflectionData[] propertyReflectionData;

			/// <summary>
			/// Both constructors go straight through the public loaders, so a new entry is typed
			/// and scanned at creation.
			/// </summary>
			public EventSourceData(BaseComponent baseComponentSource) {
				this.LoadEventSource(baseComponentSource);
			}

			public EventSourceData(BaseBehaviour baseBehaviourSource) {
				this.LoadEventSource(baseBehaviourSource);
			}

			/// <summary>
			/// Records one subscription as indexes into eventReflectionData and
			/// propertyReflectionData; a propertyIndex of -1 means no property was matched.
			/// </summary>
			[System.Serializable]
			public class SubscriptionData {
				public int eventIndex = -1;
				public int propertyIndex = -1;
				public SubscriptionData(int _eventIndex, int _propertyIndex) {
					this.eventIndex = _eventIndex;
					this.propertyIndex = _propertyIndex;
				}
			}

			public SubscriptionData[] subscriptionData;

			/// <summary>
			/// Refuses a component that differs from the stored one and logs a warning, so one
			/// entry never mixes two sources. A null stored component accepts any. Otherwise it
			/// marks the entry BASE_COMPONENT and scans through the shared loader.
			/// </summary>
			public void LoadEventSource(BaseComponent baseComponentSource) {
				if(this.baseComponent != null && this.baseComponent != baseComponentSource) {
					UnifyDebugger.LogWarning("Event source is different from the one stored. Ignoring LoadEventSource call.");
					return;
				}

				this.baseComponent = baseComponentSource;

				this.sourceType = (int)EventSourceData.SourceType.BASE_COMPONENT;

				this.LoadEventSource((ActionReceiver)baseComponentSource);
			}

			/// <summary>
			/// Behaviour twin of the component loader: the same guard, with the type set to
			/// BASE_BEHAVIOUR.
			/// </summary>
			public void LoadEventSource(BaseBehaviour baseBehaviourSource) {
				if(this.baseBehaviour != null && this.baseBehaviour != baseBehaviourSource) {
					UnifyDebugger.LogWarning("Event source is different from the one stored. Ignoring LoadEventSource call.");
					return;
				}

				this.baseBehaviour = baseBehaviourSource;

				this.sourceType = (int)EventSourceData.SourceType.BASE_BEHAVIOUR;

				this.LoadEventSource((ActionReceiver)baseBehaviourSource);
			}

			/// <summary>
			/// Merges rather than replaces. Entries already cached are kept with their indices, and
			/// only tagged members whose title isn't present yet are appended. Members that
			/// vanished from the type stay cached, which keeps stored subscription indexes valid
			/// across reloads. For example, cached [A(0), B(1)] with a type now exposing B and C
			/// becomes [A(0), B(1), C(2)].
			/// </summary>
			private void LoadEventSource(ActionReceiver newActionReceiver) {
				if(this.actionReceiver != null && this.actionReceiver != newActionReceiver) {
					UnifyDebugger.LogWarning("Event source is different from the one stored. Ignoring LoadEventSource call.");
					return;
				}

				List<EventReflectionData> eventReflectionDataList = null;

				if(this.eventReflectionData != null) {
					eventReflectionDataList = this.eventReflectionData.ToList<EventReflectionData>();
				}
				else {
					eventReflectionDataList = new List<EventReflectionData>();
				}

				// Only public instance events are scanned, and only those carrying
				// SuperTriggerEventAttribute are cached.
				EventInfo[] events = newActionReceiver.GetType().GetEvents(BindingFlags.Instance | BindingFlags.Public);

				foreach (EventInfo eventInfo in events)
				{
					SuperTriggerEventAttribute fi = System.Attribute.GetCustomAttribute(eventInfo,typeof(SuperTriggerEventAttribute)) as SuperTriggerEventAttribute;
					if (fi != null) {
						bool addToList = false;
						// addToList is set true when the title is already cached, and that skips
						// the add below; titles, not CLR names, decide duplicates.
						for(int i = 0; i < eventReflectionDataList.Count; i++) {
							if(eventReflectionDataList[i].eventTitle == fi.name) {
								addToList = true;
								break;
							}
						}
						if(!addToList) {
							// The new index equals the current count, so indices run 0, 1, 2 in
							// order of addition and match array positions.
							int newIndex = eventReflectionDataList.Count;
							EventReflectionData eventReflectionData = new EventReflectionData(fi.name, fi.name, eventInfo.Name, newIndex);
							eventReflectionDataList.Add(eventReflectionData); 
						}
					}
			 
				}

				List<PropertyReflectionData> propertyReflectionDataList = null;

				if(this.propertyReflectionData != null) {
					propertyReflectionDataList = this.propertyReflectionData.ToList<PropertyReflectionData>();
				}
				else {
					propertyReflectionDataList = new List<PropertyReflectionData>();
				}

				PropertyInfo[] properties = newActionReceiver.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

				foreach (PropertyInfo propertyInfo in properties)
				{
					SuperTriggerPropertyAttribute fi = System.Attribute.GetCustomAttribute(propertyInfo,typeof(SuperTriggerPropertyAttribute)) as SuperTriggerPropertyAttribute;
					if (fi != null) {
						// Same merge rule for properties: a title already cached is skipped, and a
						// new one gets the current count as its index.
						if(!propertyReflectionDataList.Any(x => x.propertyTitle == fi.name)) {
							PropertyReflectionData propertyReflectionData = new PropertyReflectionData(fi.name, fi.name, propertyInfo.Name, propertyInfo.PropertyType, propertyReflectionDataList.Count);
							propertyReflectionDataList.Add(propertyReflectionData); 
						}
					}
				}


				// The receiver and both arrays are stored only after both scans finish, so a
				// reader never sees one array updated and the other stale.
				this.actionReceiver = newActionReceiver;
				this.eventReflectionData = eventReflectionDataList.ToArray();
				this.propertyReflectionData = propertyReflectionDataList.ToArray();
			}

			/// <summary>
			/// Any sourceType other than BASE_BEHAVIOUR maps to BaseComponent.
			/// </summary>
			public System.Type GetSourceType() {
				if(this.sourceType == (int)EventSourceData.SourceType.BASE_BEHAVIOUR) {
					return typeof(BaseBehaviour);
				} else {
					return typeof(BaseComponent);
				}
			}

			/// <summary>
			/// Without useCustomName this returns the runtime type's full name. With it, the
			/// source's identifier is preferred and the type name is the fallback when the
			/// identifier is null or empty.
			/// </summary>
			public string GetSourceIdentifier(bool useCustomName = false) {
				string newIdentifier = string.Empty;

				if(this.sourceType == (int)EventSourceData.SourceType.BASE_BEHAVIOUR) {
					if (!useCustomName) {
						return this.baseBehaviour.GetType().ToString();
					} else {
						newIdentifier = this.baseBehaviour.identifier;
						if(string.IsNullOrEmpty(newIdentifier)) {
							return this.baseBehaviour.GetType().ToString();
						}
						return newIdentifier;
					}
				} else {
					if (!useCustomName) {
						return this.baseComponent.GetType().ToString();
					} else {
						newIdentifier = this.baseComponent.identifier;
						if(string.IsNullOrEmpty(newIdentifier)) {
							return this.baseComponent.GetType().ToString();
						}
						return newIdentifier;
					}
				}
			}

			/// <summary>
			/// Looks up by title and returns the first match. On a miss it logs a warning and
			/// returns null. propertyReflectionData must not be null, so the entry has to be loaded
			/// first.
			/// </summary>
			public PropertyReflectionData GetProperty(string propertyTitle) {
				if(this.propertyReflectionData.Any(x => x.propertyTitle == propertyTitle)) {
					return this.propertyReflectionData.FirstOrDefault(x => x.propertyTitle == propertyTitle);
				}
				UnifyDebugger.LogWarning("Could not find property. Title: " + propertyTitle);
				return null;
			}

			/// <summary>
			/// Replaces the first entry with the same title in place, so the array length and other
			/// positions stay as they are; an unknown title only logs.
			/// </summary>
			public void SetProperty(PropertyReflectionData _propertyReflectionData) {
				if(this.propertyReflectionData.Any(x => x.propertyTitle == _propertyReflectionData.propertyTitle)) {
					for(int i = 0; i < this.propertyReflectionData.Length; i++) {
						if(this.propertyReflectionData[i].propertyTitle == _propertyReflectionData.propertyTitle) {
							this.propertyReflectionData[i] = _propertyReflectionData;
							break;
						}
					}
				} else {
					UnifyDebugger.LogWarning("Could not set property.");
				}
			}

			/// <summary>
			/// Title lookup in the event cache with the same rules as GetProperty: first match, or
			/// null with a warning.
			/// </summary>
			public EventReflectionData GetEvent(string eventTitle) {
				if(this.eventReflectionData.Any(x => x.eventTitle == eventTitle)) {
					return this.eventReflectionData.FirstOrDefault(x => x.eventTitle == eventTitle);
				}
				UnifyDebugger.LogWarning("Could not find property. Title: " + eventTitle);
				return null;
			}

			/// <summary>
			/// In-place replacement of the first event entry with a matching title; an unknown
			/// title only logs.
			/// </summary>
			public void SetEvent(EventReflectionData _eventReflectionData) {
				if(this.eventReflectionData.Any(x => x.eventTitle == _eventReflectionData.eventTitle)) {
					for(int i = 0; i < this.eventReflectionData.Length; i++) {
						if(this.eventReflectionData[i].eventTitle == _eventReflectionData.eventTitle) {
							this.eventReflectionData[i] = _eventReflectionData;
							break;
						}
					}
				} else {
					UnifyDebugger.LogWarning("Could not set property.");
				}
			}

			/// <summary>
			/// Resolves both titles to cached indexes and appends one SubscriptionData. An unknown
			/// event title stops here with a warning and records nothing.
			/// </summary>
			public void SubscribeToEvent(string targetEventTitle, string targetPropertyTitle = "") {
				EventReflectionData eventReflectionData = this.GetEvent(targetEventTitle);

				if(eventReflectionData == null) {
					UnifyDebugger.LogWarning("Unknown event title to subscribe.");
					return;
				} else {
					int eventIndex = eventReflectionData.index;

					PropertyReflectionData propertyReflectionData = this.GetProperty(targetPropertyTitle);

					// With the default empty property title, GetProperty usually misses, logs a
					// warning, and the subscription is stored with propertyIndex -1.
					int propertyIndex = (propertyReflectionData == null) ? -1 : propertyReflectionData.index;

					List<SubscriptionData> subscriptionDataList = null;

					if(this.subscriptionData != null) {
						subscriptionDataList = this.subscriptionData.ToList();
					} else {
						subscriptionDataList = new List<SubscriptionData>();
					}

					// No duplicate check: subscribing twice with the same titles appends two equal
					// entries.
					subscriptionDataList.Add(new SubscriptionData(eventIndex, propertyIndex));
					this.subscriptionData = subscriptionDataList.ToArray();
				}
			}
		}

		/// <summary>
		/// One entry per source object, matched by reference to its baseComponent or baseBehaviour.
		/// </summary>
		public EventSourceData[] eventSourceData;

		//Load or reload event reflection data
		public void AddEventSource(BaseComponent _componentSource) {
			// Works on a copy and assigns a new array each call, so a reference held to the old
			// array sees no change. A component not yet present gets a new, scanned entry; one
			// already present is reloaded in place through the merging loader.
			List<EventSourceData> eventSourceDataList = null;

			if(this.eventSourceData != null) {
				eventSourceDataList = this.eventSourceData.ToList();
			} else {
				eventSourceDataList = new List<EventSourceData>();
			}

			if(!eventSourceDataList.Any(x => x.baseComponent == _componentSource)) {
				eventSourceDataList.Add(new EventSourceData(_componentSource));
			} else {
				for(int i = 0; i < eventSourceDataList.Count; i++) {
					if(eventSourceDataList[i].baseComponent == _componentSource) {
						eventSourceDataList[i].LoadEventSource(_componentSource);
						break;
					}
				}
			}

			this.eventSourceData = eventSourceDataList.ToArray();
		}

		/// <summary>
		/// Behaviour version of AddEventSource with the same append-or-reload rule, matching on
		/// baseBehaviour.
		/// </summary>
		public void AddEventSource(BaseBehaviour _behaviourSource) {
			List<EventSourceData> eventSourceDataList = null;

			if(this.eventSourceData != null) {
				eventSourceDataList = this.eventSourceData.ToList();
			} else {
				eventSourceDataList = new List<EventSourceData>();
			}

			if(!eventSourceDataList.Any(x => x.baseBehaviour == _behaviourSource)) {
				eventSourceDataList.Add(new EventSourceData(_behaviourSource));
			} else {
				for(int i = 0; i < eventSourceDataList.Count; i++) {
					if(eventSourceDataList[i].baseBehaviour == _behaviourSource) {
						eventSourceDataList[i].LoadEventSource(_behaviourSource);
						break;
					}
				}
			}

			this.eventSourceData = eventSourceDataList.ToArray();
		}

		/// <summary>
		/// Applies the append-or-reload rule to each behaviour in list order and writes the array
		/// once at the end. A behaviour listed twice is added on its first occurrence and reloaded
		/// on its second.
		/// </summary>
		public void AddEventSourceList(List<BaseBehaviour> _behaviourSourceList) {
			List<EventSourceData> eventSourceDataList = null;

			if(this.eventSourceData != null) {
				eventSourceDataList = this.eventSourceData.ToList();
			} else {
				eventSourceDataList = new List<EventSourceData>();
			}

			foreach(BaseBehaviour baseBehaviour in _behaviourSourceList) {
				if(!eventSourceDataList.Any(x => x.baseBehaviour == baseBehaviour)) {
					eventSourceDataList.Add(new EventSourceData(baseBehaviour));
				} else {
					for(int i = 0; i < eventSourceDataList.Count; i++) {
						if(eventSourceDataList[i].baseBehaviour == baseBehaviour) {
							eventSourceDataList[i].LoadEventSource(baseBehaviour);
							break;
						}
					}
				}
			}
			this.eventSourceData = eventSourceDataList.ToArray();
		}


		/// <summary>
		/// Component list version; same per-item rule and a single write at the end.
		/// </summary>
		public void AddEventSourceList(List<BaseComponent> _baseComponentSourceList) {
			List<EventSourceData> eventSourceDataList = null;

			if(this.eventSourceData != null) {
				eventSourceDataList = this.eventSourceData.ToList();
			} else {
				eventSourceDataList = new List<EventSourceData>();
			}

			foreach(BaseComponent baseComponent in _baseComponentSourceList) {
				if(!eventSourceDataList.Any(x => x.baseComponent == baseComponent)) {
					eventSourceDataList.Add(new EventSourceData(baseComponent));
				} else {
					for(int i = 0; i < eventSourceDataList.Count; i++) {
						if(eventSourceDataList[i].baseComponent == baseComponent) {
							eventSourceDataList[i].LoadEventSource(baseComponent);
							break;
						}
					}
				}
			}
			this.eventSourceData = eventSourceDataList.ToArray();
		}

		/// <summary>
		/// Matches sources by actionReceiver, which the loaders set for both kinds. eventSourceData
		/// must be non-null, so AddEventSource has to have run since creation or Clear; otherwise
		/// Any throws. An unknown receiver logs and returns null.
		/// </summary>
		public Type GetSourceType(ActionReceiver actionReceiverSource) {
			if(this.eventSourceData.Any(x => x.actionReceiver == actionReceiverSource)) {
				return this.eventSourceData.FirstOrDefault(x => x.actionReceiver == actionReceiverSource).GetSourceType();
			}
			UnifyDebugger.LogWarning("Event source not yet added.");
			return null;
		}

		/// <summary>
		/// Returns the custom identifier when one is set and the type name otherwise; an unknown
		/// receiver gives an empty string.
		/// </summary>
		public string GetSourceName(ActionReceiver actionReceiverSource) {
			if(this.eventSourceData.Any(x => x.actionReceiver == actionReceiverSource)) {
				return this.eventSourceData.FirstOrDefault(x => x.actionReceiver == actionReceiverSource).GetSourceIdentifier(true);
			}
			UnifyDebugger.LogWarning("Event source not yet added.");
			return string.Empty;
		}

		/// <summary>
		/// Returns the cached array itself, so edits made through it change the stored cache; an
		/// unknown receiver gives null.
		/// </summary>
		public EventSourceData.EventReflectionData[] GetEventNames(ActionReceiver actionReceiverSource) {
			if(this.eventSourceData.Any(x => x.actionReceiver == actionReceiverSource)) {
				return this.eventSourceData.FirstOrDefault(x => x.actionReceiver == actionReceiverSource).eventReflectionData;
			}
			return null;
		}


		public EventSourceData.PropertyReflectionData[] GetPropertyNames(ActionReceiver actionReceiverSource) {
			if(this.eventSourceData.Any(x => x.actionReceiver == actionReceiverSource)) {
				return this.eventSourceData.FirstOrDefault(x => x.actionReceiver == actionReceiverSource).propertyReflectionData;
			}
			return null;
		}


		/// <summary>
		/// Drops every source with its caches and subscriptions; the lookup methods need a new
		/// AddEventSource before they are used again.
		/// </summary>
		public void Clear() {
			this.eventSourceData = null;
		}
	}

	/// <summary>
	/// Serialized so the reflection caches survive saving, and hidden because editor code fills it
	/// rather than the default inspector.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	public EventSubscriptionData eventSubscriptionData = new EventSubscriptionData();

	/// <summary>
	/// Whether TriggerAnalyticsHit sends; EnableBehaviour and DisableBehaviour switch it. It starts
	/// enabled, so the first enable call raises nothing.
	/// </summary>
	private bool enabled = true;
	/// <summary>
	/// Set by Awake from slot 0; OnEnable and OnDisable need it non-null to subscribe or
	/// unsubscribe.
	/// </summary>
	private EventInfo eventInfo;
	/// <summary>
	/// Created once in Awake. OnDisable must pass this same delegate instance that OnEnable added,
	/// or the remove would not match.
	/// </summary>
	private EventHandler<System.EventArgs> eventHandler;

	/// <summary>
	/// Values start at 5 so they index unifyDataSource directly: PRICE, the last at 24, lands in
	/// the last of the 25 slots, and 0 to 4 stay free for the trigger event and the custom
	/// properties.
	/// </summary>
	public enum AnalyticsParameterId : int {
		SCREENNAME = 5, CATEGORY = 6, ACTION = 7, LABEL = 8, DESCRIPTION = 9,
		NAME = 10, NETWORK = 11, TARGET = 12, TRANSACTIONID = 13, AFFILIATION = 14,
		CURRENCYCODE = 15, SKU = 16, ISFATAL = 17, INTERVAL = 18, VALUE = 19,
		QUANTITY = 20, TAX = 21, REVENUE = 22, SHIPPING = 23, PRICE = 24
	}

	/// <summary>
	/// The stored int is cast to this in SendGenericLiteralAnalyticsData; a number outside 0 to 6
	/// sends nothing and raises no Dispatched event.
	/// </summary>
	public enum AnalyticsType : int {
		SCREEN = 0, EVENT = 1, TIMING = 2, TRANSACTION = 3, ITEM = 4, SOCIAL = 5, EXCEPTION = 6
	}

	/// <summary>
	/// Target type for each parameter when a non-literal value read from a property is converted:
	/// long for VALUE, INTERVAL and QUANTITY, double for PRICE, TAX, REVENUE and SHIPPING.
	/// </summary>
	public Dictionary<AnalyticsParameterId, Type> analyticsParameterTypes = new Dictionary<AnalyticsParameterId, Type> {
		{AnalyticsParameterId.ACTION, typeof(string)},
		{AnalyticsParameterId.AFFILIATION, typeof(string)},
		{AnalyticsParameterId.CATEGORY, typeof(string)},
		{AnalyticsParameterId.CURRENCYCODE, typeof(string)},
		{AnalyticsParameterId.DESCRIPTION, typeof(string)},
		{AnalyticsParameterId.INTERVAL, typeof(long)},
		{AnalyticsParameterId.ISFATAL, typeof(bool)},
		{AnalyticsParameterId.LABEL, typeof(string)},
		{AnalyticsParameterId.NAME, typeof(string)},
		{AnalyticsParameterId.NETWORK, typeof(string)},
		{AnalyticsParameterId.PRICE, typeof(double)},
		{AnalyticsParameterId.QUANTITY, typeof(long)},
		{AnalyticsParameterId.REVENUE, typeof(double)},
		{AnalyticsParameterId.SCREENNAME, typeof(string)},
		{AnalyticsParameterId.SHIPPING, typeof(double)},
		{AnalyticsParameterId.SKU, typeof(string)},
		{AnalyticsParameterId.TARGET, typeof(string)},
		{AnalyticsParameterId.TAX, typeof(double)},
		{AnalyticsParameterId.TRANSACTIONID, typeof(string)},
		{AnalyticsParameterId.VALUE, typeof(long)}
	};

	/// <summary>
	/// Name passed to RaiseEvent and used as a key in eventsList; it matches the title in the
	/// attribute below.
	/// </summary>
	public static readonly string evAnalyticsEnabled = "Analytics Enabled";
	/// <summary>
	/// The explicit add and remove route handlers into a protected delegate field, which is what
	/// the class hands to RaiseEvent. The attribute is what EventSubscriptionData's scan looks for.
	/// </summary>
	[SuperTriggerEvent("Analytics Enabled", "Description for the <b>Analytics Enabled</b> event.")]
	public event EventHandler<System.EventArgs> analyticsEnabledEvent {
		add { this.analyticsEnabledInvoker += value; }
		remove { this.analyticsEnabledInvoker -= value; }
	}
	/// <summary>
	/// Null until a handler is added; the Disabled and Dispatched events below follow the same
	/// pattern.
	/// </summary>
	protected EventHandler<System.EventArgs> analyticsEnabledInvoker;

	public static readonly string evAnalyticsDisabled = "Analytics Disabled";
	[SuperTriggerEvent("Analytics Disabled", "Description for the <b>Analytics Disabled</b> event.")]
	public event EventHandler<System.EventArgs> analyticsDisabledEvent {
		add { this.analyticsDisabledInvoker += value; }
		remove { this.analyticsDisabledInvoker -= value; }
	}
	protected EventHandler<System.EventArgs> analyticsDisabledInvoker;

	public static readonly string evAnalyticsSent = "Analytics Dispatched";
	[SuperTriggerEvent("Analytics Dispatched", "Description for the <b>Analytics Dispatched</b> event.")]
	public event EventHandler<System.EventArgs> analyticsSentEvent {
		add { this.analyticsSentInvoker += value; }
		remove { this.analyticsSentInvoker -= value; }
	}
	protected EventHandler<System.EventArgs> analyticsSentInvoker;

	//Hide Attributes for parameters
	[SerializeField]
	[HideInInspector]
	private UnifyDataSource[] _unifyDataSource;
	/// <summary>
	/// The array length is fixed at 25 (20 AnalyticsParameterId names plus 5). Whenever the stored
	/// array is null or any other length, it is replaced with 25 fresh, empty slots, which throws
	/// away any settings it held. Indexing such as unifyDataSource[0] therefore never goes out of
	/// range.
	/// </summary>
	public UnifyDataSource[] unifyDataSource {
		get { 
			int parameterNumber = System.Enum.GetNames(typeof(AnalyticsParameterId)).Length + 5;
			if(this._unifyDataSource == null || this._unifyDataSource.Length != parameterNumber) {
				this._unifyDataSource = new UnifyDataSource[parameterNumber];
				for(int i = 0; i < this._unifyDataSource.Length; i++) {
					this._unifyDataSource[i] = new UnifyDataSource();
				}
			}
			return this._unifyDataSource; 
		}
		// The incoming array is stored as given, whatever its length; the next get replaces it if
		// its length isn't 25.
		set { 
			int parameterNumber = System.Enum.GetNames(typeof(AnalyticsParameterId)).Length + 5;
			if(this._unifyDataSource == null || this._unifyDataSource.Length != parameterNumber) {
				this._unifyDataSource = new UnifyDataSource[parameterNumber];
				for(int i = 0; i < this._unifyDataSource.Length; i++) {
					this._unifyDataSource[i] = new UnifyDataSource();
				}
			}
			this._unifyDataSource = value; 
		}
	}

	[HideInInspector]
	[SerializeField]
	private int _dataSource;
	/// <summary>
	/// The switch branches take no action, so any int is stored as given; TriggerAnalyticsHit acts
	/// only on UNIFY and LITERAL and ignores other values.
	/// </summary>
	public int dataSource { 
		get { return _dataSource; } 
		set { 
			switch((DataSource)value) {
			case DataSource.UNIFY:
				break;
			case DataSource.LITERAL:
				break;
			}
			this._dataSource = value; 
		} 
	}

	//TriggerSource
	[HideInInspector]
	[SerializeField]
	private int _triggerSource = (int)TriggerSource.BOTH;
	/// <summary>
	/// Stored as given; defaults to BOTH so a new instance reacts to both the event and the action.
	/// </summary>
	public int triggerSource { 
		get { return _triggerSource; } 
		set {
			switch((TriggerSource)value) {
			case TriggerSource.ACTION:
				break;
			case TriggerSource.EVENT:
				break;
			case TriggerSource.BOTH:
				break;
			}
			this._triggerSource = value; 
		} 
	}

	//AnalyticsType
	[SerializeField]
	[HideInInspector]
	private int _analyticsType = (int)AnalyticsType.EVENT;
	/// <summary>
	/// Defaults to EVENT; read as an AnalyticsType when sending.
	/// </summary>
	public int analyticsType { 
		get { return _analyticsType; } 
		set {this._analyticsType = value; } 
	}

	[HideInInspector]
	[SerializeField]
	private bool _addCustomIntProperty = false;
	/// <summary>
	/// These four flags, for int, currency, time and string, decide which of slots 1 to 4
	/// AddCustomProperty reads, and only when dataSource is UNIFY.
	/// </summary>
	public bool addCustomIntProperty { 
		get { return _addCustomIntProperty; } 
		set { this._addCustomIntProperty = value; }
	}

	[SerializeField]
	[HideInInspector]
	private bool _addCustomCurrencyProperty = false;
	public bool addCustomCurrencyProperty { 
		get { return _addCustomCurrencyProperty; } 
		set { this._addCustomCurrencyProperty = value; }
	}

	[SerializeField]
	[HideInInspector]
	private bool _addCustomTimeProperty = false;
	public bool addCustomTimeProperty { 
		get { return _addCustomTimeProperty; } 
		set { this._addCustomTimeProperty = value; }
	}

	[SerializeField]
	[HideInInspector]
	private bool _addCustomStringProperty = false;
	public bool addCustomStringProperty { 
		get { return _addCustomStringProperty; } 
		set { this._addCustomStringProperty = value; }
	}

	//ScreenName
	[HideInInspector]
	[SerializeField]
	private string _screenName = string.Empty;
	public string screenName { 
		get { return _screenName; } 
		set { this._screenName = value; }
	}

	
	//Category
	[SerializeField]
	[HideInInspector]
	private string _category = string.Empty;
	public string category { 
		get { return _category; } 
		set { this._category = value; }
	}

	//Action
	[SerializeField]
	[HideInInspector]
	private bool _actionEdited = false;
	public bool actionEdited { 
		get { return _actionEdited; } 
		set { this._actionEdited = value; }
	}

	[HideInInspector]
	[SerializeField]
	private string _action = string.Empty;
	public string action { 
		get { return _action; } 
		set { this._action = value; }
	}

	//Label
	[HideInInspector]
	[SerializeField]
	private string _label = string.Empty;
	public string label { 
		get { return _label; } 
		set { this._label = value; }
	}

	//AnalyticsDescription
	[SerializeField]
	[HideInInspector]
	private string _analyticsDescription = string.Empty;
	public string analyticsDescription { 
		get { return _analyticsDescription; } 
		set { this._analyticsDescription = value; }
	}
	
	//AnalyticsName
	[HideInInspector]
	[SerializeField]
	private string _analyticsName = string.Empty;
	public string analyticsName { 
		get { return _analyticsName; } 
		set { this._analyticsName = value; }
	}

	//Network
	[HideInInspector]
	[SerializeField]
	private string _network = string.Empty;
	public string network { 
		get { return _network; } 
		set { this._network = value; }
	}
	
	//Target
	[HideInInspector]
	[SerializeField]
	private string _target = string.Empty;
	public string target { 
		get { return _target; } 
		set { this._target = value; }
	}

	//TransactionId
	[SerializeField]
	[HideInInspector]
	private string _transactionId = string.Empty;
	public string transactionId { 
		get { return _transactionId; } 
		set { this._transactionId = value; }
	}

	//Affiliation
	[HideInInspector]
	[SerializeField]
	private string _affiliation = string.Empty;
	public string affiliation { 
		get { return _affiliation; } 
		set { this._affiliation = value; }
	}
	
	//CurrencyCode
	[SerializeField]
	[HideInInspector]
	private string _currencyCode = string.Empty;
	public string currencyCode { 
		get { return _currencyCode; } 
		set { this._currencyCode = value; }
	}

	//SKU
	[HideInInspector]
	[SerializeField]
	private string _sku = string.Empty;
	public string sku { 
		get { return _sku; } 
		set { this._sku = value; }
	}
	
	//isFatal
	[SerializeField]
	[HideInInspector]
	private bool _isFatal = false;
	public bool isFatal { 
		get { return _isFatal; } 
		set { this._isFatal = value; }
	}

	//IntervalIsLiteral
	[SerializeField]
	[HideInInspector]
	private bool _intervalIsLiteral = true;
	/// <summary>
	/// Each IsLiteral flag chooses between the stored field and a property read from the slot with
	/// the same AnalyticsParameterId; all of them default to true, so a new instance sends its
	/// stored values.
	/// </summary>
	public bool intervalIsLiteral { 
		get { return _intervalIsLiteral; } 
		set { this._intervalIsLiteral = value; }
	}

	//Interval
	[HideInInspector]
	[SerializeField]
	private long _interval = 0;
	public long interval { 
		get { return _interval; } 
		set { this._interval = value; }
	}

	//ValueIsLiteral
	[HideInInspector]
	[SerializeField]
	private bool _valueIsLiteral = true;
	public bool valueIsLiteral { 
		get { return _valueIsLiteral; } 
		set { this._valueIsLiteral = value; }
	}

	//Value
	[HideInInspector]
	[SerializeField]
	private long _value = 0;
	public long value { 
		get { return _value; } 
		set { this._value = value; }
	}

	//QuantityIsLiteral
	[HideInInspector]
	[SerializeField]
	private bool _quantityIsLiteral = true;
	public bool quantityIsLiteral { 
		get { return _quantityIsLiteral; } 
		set { this._quantityIsLiteral = value; }
	}

	//Quantity
	[HideInInspector]
	[SerializeField]
	private long _quantity = 0;
	public long quantity { 
		get { return _quantity; } 
		set { this._quantity = value; }
	}

	//TaxIsLiteral
	[HideInInspector]
	[SerializeField]
	private bool _taxIsLiteral = true;
	public bool taxIsLiteral { 
		get { return _taxIsLiteral; } 
		set { this._taxIsLiteral = value; }
	}
	//Tax
	[SerializeField]
	[HideInInspector]
	private double _tax = 0;
	public double tax { 
		get { return _tax; } 
		set { this._tax = value; }
	}

	//RevenueIsLiteral
	[SerializeField]
	[HideInInspector]
	private bool _revenueIsLiteral = true;
	public bool revenueIsLiteral { 
		get { return _revenueIsLiteral; } 
		set { this._revenueIsLiteral = value; }
	}
	
	//Revenue
	[HideInInspector]
	[SerializeField]
	private double _revenue = 0;
	public double revenue { 
		get { return _revenue; } 
		set { this._revenue = value; }
	}

	//ShippingIsLiteral
	[HideInInspector]
	[SerializeField]
	private bool _shippingIsLiteral = true;
	public bool shippingIsLiteral { 
		get { return _shippingIsLiteral; } 
		set { this._shippingIsLiteral = value; }
	}

	//Shipping
	[HideInInspector]
	[SerializeField]
	private double _shipping = 0;
	public double shipping { 
		get { return _shipping; } 
		set { this._shipping = value; }
	}

	//PriceIsLiteral
	[HideInInspector]
	[SerializeField]
	private bool _priceIsLiteral = true;
	public bool priceIsLiteral { 
		get { return _priceIsLiteral; } 
		set { this._priceIsLiteral = value; }
	}	

	//Price
	[HideInInspector]
	[SerializeField]
	private double _price = 0;
	public double price { 
		get { return _price; } 
		set { this._price = value; }
	}

	/// <summary>
	/// Does nothing when already enabled, so the Enabled event fires only on a real change. It
	/// passes both the event name and analyticsEnabledInvoker to RaiseEvent.
	/// </summary>
	[SuperTriggerAction("Enable Upload", "Description for the <b>Enable Upload</b> action.")]
	public void EnableBehaviour() {
		if (this.enabled) {
			return;
		}
		this.enabled = true;
		RaiseEvent(evAnalyticsEnabled);
		RaiseEvent(analyticsEnabledInvoker);
	}
	
	/// <summary>
	/// Mirrors EnableBehaviour: fires the Disabled event only on a change from enabled. Afterwards
	/// TriggerAnalyticsHit returns at once.
	/// </summary>
	[SuperTriggerAction("Disable Upload", "Description for the <b>Disable Upload</b> action.")]
	public void DisableBehaviour() {
		if (!this.enabled) {
			return;
		}
		this.enabled = false;
		RaiseEvent(evAnalyticsDisabled);
		RaiseEvent(analyticsDisabledInvoker);
	}

	
	/// <summary>
	/// The only public path to a send. It returns when disabled, and isn't itself gated by
	/// triggerSource; that check lives in actionsList and in the event subscription. Any dataSource
	/// other than UNIFY or LITERAL sends nothing.
	/// </summary>
	[SuperTriggerAction("Send Analytics Data Set", "Description for the <b>Send Analytics Data Set</b> action.")]
	public void TriggerAnalyticsHit() {
		if(!this.enabled) return;
		switch((DataSource)this._dataSource) {
		case DataSource.LITERAL:
			SendGenericLiteralAnalyticsData();
			break;
		case DataSource.UNIFY:
			// Stays null when no custom flag is set; SendGenericLiteralAnalyticsData then creates
			// its own parameter object.
			AnalyticsParameter generatedParameters = null;
			// Each call fills and returns the same object, so all enabled custom values end up in
			// one AnalyticsParameter; the numbers 1 to 4 are the slot indexes.
			if(this.addCustomIntProperty) generatedParameters = AddCustomProperty(1, generatedParameters);
			if(this.addCustomCurrencyProperty) generatedParameters = AddCustomProperty(2, generatedParameters);
			if(this.addCustomTimeProperty) generatedParameters = AddCustomProperty(3, generatedParameters);
			if(this.addCustomStringProperty) generatedParameters = AddCustomProperty(4, generatedParameters);

			SendGenericLiteralAnalyticsData(generatedParameters); 
			break;
		}
	}

	/// <summary>
	/// The Set actions write the backing fields directly. The values are used at the next send, and
	/// only where the matching IsLiteral flag, if any, is true.
	/// </summary>
	[SuperTriggerAction("Set Transaction Id Action Name", "Description for the <b>Set Transaction Id Action Name</b> action.")]
	public void SetTransactionId (string newTransactionId) {
		this._transactionId = newTransactionId;
	}

	[SuperTriggerAction("Set SKU Action Name", "Description for the <b>Set SKU Action Name</b> action.")]
	public void SetSKU (string newSKU) {
		this._sku = newSKU;
	}

	[SuperTriggerAction("Set Currency Code Action Name", "Description for the <b>Set Currency Code Action Name</b> action.")]
	public void SetCurrencyCode (string newCurrencyCode) {
		this._currencyCode = newCurrencyCode;
	}

	[SuperTriggerAction("Set Target Action Name", "Description for the <b>Set Target Action Name</b> action.")]
	public void SetTarget (string newTarget) {
		this._target = newTarget;
	}

	[SuperTriggerAction("Set Value Action Name", "Description for the <b>Set Value Action Name</b> action.")]
	public void SetValue (long newValue) {
		this._value = newValue;
	}

	[SuperTriggerAction("Set Interval Action Name", "Description for the <b>Set Interval Action Name</b> action.")]
	public void SetInterval (long newInterval) {
		this._interval = newInterval;
	}

	[SuperTriggerAction("Set Tax Action Name", "Description for the <b>Set Tax Action Name</b> action.")]
	public void SetTax (double newTax) {
		this._tax = newTax;
	}

	[SuperTriggerAction("Set Revenue Action Name", "Description for the <b>Set Revenue Action Name</b> action.")]
	public void SetRevenue (double newRevenue) {
		this._revenue = newRevenue;
	}

	[SuperTriggerAction("Set Shipping Action Name", "Description for the <b>Set Shipping Action Name</b> action.")]
	public void SetShipping (double newShipping) {
		this._shipping = newShipping;
	}

	[SuperTriggerAction("Set Price Action Name", "Description for the <b>Set Price Action Name</b> action.")]
	public void SetPrice (double newPrice) {
		this._price = newPrice;
	}

	[SuperTriggerAction("Set Quantity Action Name", "Description for the <b>Set Quantity Action Name</b> action.")]
	public void SetQuantity (long newQuantity) {
		this._quantity = newQuantity;
	}

	/// <summary>
	/// Reads one custom property from the given slot and writes it as text into the matching field
	/// of the parameter object. Slot 1 goes to intValue, 2 to currencyValue, 3 to timeValue, and 4
	/// or any other number to stringValue. A slot without a receiver or property key, or whose key
	/// names no public instance property, leaves the object unchanged.
	/// </summary>
	private AnalyticsParameter AddCustomProperty (int sourceId, AnalyticsParameter analyticsParameter = null) {

		// The object is created even when nothing is read, so the caller always gets a non-null
		// result.
		if(analyticsParameter == null) analyticsParameter = new AnalyticsParameter();

		if(this.unifyDataSource[sourceId].actionReceiver != null && !string.IsNullOrEmpty(this.unifyDataSource[sourceId].propertyKey)) {
			PropertyInfo propertyInfo = this.unifyDataSource[sourceId].actionReceiver.GetType().GetProperty(this.unifyDataSource[sourceId].propertyKey, BindingFlags.Instance | BindingFlags.Public);
			if(propertyInfo != null) {
				switch(sourceId) {
				case 1:
					// The property is converted to int and then multiplied by the float
					// multiplier, so the text can show a fraction: 7 with multiplier 1.5 gives
					// 10.5f, written as "10.5" in the current culture's format.
					analyticsParameter.intValue = 
						(Convert.ToInt32(propertyInfo.GetGetMethod().Invoke(this.unifyDataSource[sourceId].actionReceiver, null)) * (this.unifyDataSource[sourceId].multiplier)).ToString();
					break;

				case 2:
					// Currency is read as double and scaled, for example 2.5 with multiplier 100
					// gives "250".
					analyticsParameter.currencyValue = 
						(Convert.ToDouble(propertyInfo.GetGetMethod().Invoke(this.unifyDataSource[sourceId].actionReceiver, null)) * (this.unifyDataSource[sourceId].multiplier)).ToString();
					break;

				// Time is read as float and scaled the same way before it is turned into text.
				case 3:
					analyticsParameter.timeValue = 
						(Convert.ToSingle(propertyInfo.GetGetMethod().Invoke(this.unifyDataSource[sourceId].actionReceiver, null)) * (this.unifyDataSource[sourceId].multiplier)).ToString();
					break;

				case 4:
				default:
					string propertyValue = string.Empty;
					// The value is handed to JsonDotNetEvents, whose callback stores the
					// serialized text. When that call returns false, an error is logged and the
					// value's own ToString is used instead, with the getter run a second time.
					if(!JsonDotNetEvents.OnSerializeEventTrigger(propertyInfo.GetGetMethod().Invoke(this.unifyDataSource[sourceId].actionReceiver, null), 
					                                             (serializedProperty) => propertyValue = serializedProperty)) {
						UnifyDebugger.LogError("Analytics Behaviour: could not serialize property.");
						propertyValue = propertyInfo.GetGetMethod().Invoke(this.unifyDataSource[sourceId].actionReceiver, null).ToString();
					}
					analyticsParameter.stringValue = propertyValue;
					break;
				}
			}
		}

		return analyticsParameter;
	}

	/// <summary>
	/// Clears one slot in layers. resetSource clears the receiver and everything below it, while
	/// resetEvent or resetProperty clears only that part. For example, ResetDataSource(3, false,
	/// false, true) empties slot 3's property key and name and puts the multiplier back to 1,
	/// keeping the receiver and event.
	/// </summary>
	public void ResetDataSource(int unifySourceId, bool resetSource = true, bool resetEvent = true, bool resetProperty = true) {
		if(resetSource) {
			this.unifyDataSource[unifySourceId].actionReceiver = null;
			this.unifyDataSource[unifySourceId].sourceIdentifier = string.Empty;
			this.unifyDataSource[unifySourceId].sourceType= string.Empty;
			this.unifyDataSource[unifySourceId].eventSourceSelected = -1;
		}
		if(resetSource || resetEvent) {
			this.unifyDataSource[unifySourceId].eventKey = string.Empty;
			this.unifyDataSource[unifySourceId].eventName = string.Empty;
			this.unifyDataSource[unifySourceId].targetEventSelected = -1;
		}
		if(resetSource || resetProperty) {
			this.unifyDataSource[unifySourceId].propertyKey = string.Empty;
			this.unifyDataSource[unifySourceId].propertyName = string.Empty;
			this.unifyDataSource[unifySourceId].multiplier = 1.0f;
			this.unifyDataSource[unifySourceId].targetPropertySelected = -1;
		}
	}


	/// <summary>
	/// Runs before OnEnable, which needs both fields set here. It acts only when slot 0 names a
	/// receiver and an event key.
	/// </summary>
	void Awake() {
		base.Awake();

		if(!string.IsNullOrEmpty(this.unifyDataSource[0].eventKey) && this.unifyDataSource[0].actionReceiver != null) {
			// Points at the two-argument TriggerAnalyticsHit overload so the delegate matches
			// EventHandler<EventArgs>.
			this.eventHandler = new EventHandler<System.EventArgs>(this.TriggerAnalyticsHit); 
		
			try {
				// The lookup by the stored key includes static events. A key that matches nothing
				// leaves eventInfo null, and OnEnable then skips subscribing; lookups that throw
				// are caught and logged.
				this.eventInfo = this.unifyDataSource[0].actionReceiver.GetType().GetEvent(this.unifyDataSource[0].eventKey, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
			} catch(System.Exception e) {
				UnifyDebugger.LogError("Error while generating Event: " + e.Message + "\n" + e.StackTrace, this.gameObject);
			}
		}

	}

	/// <summary>
	/// Unless triggerSource is ACTION only, this adds the stored handler to the slot-0 receiver's
	/// event through its public add accessor. Reflection errors are logged, not thrown.
	/// </summary>
	void OnEnable() {
		if(this._triggerSource != (int)TriggerSource.ACTION) {
			if(!string.IsNullOrEmpty(this.unifyDataSource[0].eventKey) && this.unifyDataSource[0].actionReceiver != null && this.eventInfo != null) {

				try {
					this.eventInfo.GetAddMethod(false).Invoke(this.unifyDataSource[0].actionReceiver, new object[] { this.eventHandler });
				} catch(System.Exception e) {
					UnifyDebugger.LogError("Error while registering to Event: " + e.Message + "\n" + e.StackTrace, this.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Mirror of OnEnable with the same conditions, so each subscription made on enable is removed
	/// on disable and repeated enable cycles don't stack handlers.
	/// </summary>
	void OnDisable() {
		if(this._triggerSource != (int)TriggerSource.ACTION) {
			if(!string.IsNullOrEmpty(this.unifyDataSource[0].eventKey) && this.unifyDataSource[0].actionReceiver != null && this.eventInfo != null) { 
			
				try {
					this.eventInfo.GetRemoveMethod(false).Invoke(this.unifyDataSource[0].actionReceiver, new object[] { this.eventHandler });
				} catch(System.Exception e) {
					UnifyDebugger.LogError("Error while unregistering from Event: " + e.Message + "\n" + e.StackTrace, this.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Adapter with the EventHandler signature; sender and args are ignored, and the hit uses only
	/// stored settings.
	/// </summary>
	void TriggerAnalyticsHit(object sender, System.EventArgs args) {
		this.TriggerAnalyticsHit();
	}

	/// <summary>
	/// Returns the value of the slot's public instance property, or null with an error logged when
	/// the slot lacks a receiver or key or the property isn't found.
	/// </summary>
	object GetPropertyFromSource(UnifyDataSource unifyDataSource) {
		if(unifyDataSource.actionReceiver != null && !string.IsNullOrEmpty(unifyDataSource.propertyKey)) {
			PropertyInfo propertyInfo = unifyDataSource.actionReceiver.GetType().GetProperty(unifyDataSource.propertyKey, BindingFlags.Instance | BindingFlags.Public);
			if(propertyInfo == null) {
				UnifyDebugger.LogError("Could not retrieve property.");
				return null;
			} else {
				return propertyInfo.GetGetMethod().Invoke(unifyDataSource.actionReceiver, null);
			}
		} else {
			UnifyDebugger.LogError("Insuficient data to retrieve property.");
			return null;
		}
	}

	/// <summary>
	/// Completes the parameter object with context and then sends one hit of the stored analytics
	/// type. It raises the Dispatched event only when a known type was sent. It is called from
	/// TriggerAnalyticsHit, either with no parameters or with those built from the custom
	/// properties.
	/// </summary>
	private void SendGenericLiteralAnalyticsData(AnalyticsParameter initialParameters = null, string customDescription = "Analytics Behaviour Hit") {
		AnalyticsParameter parameters = null;

		if(initialParameters == null) {
			parameters = new AnalyticsParameter();
		} else {
			parameters = initialParameters;
		}

		// Every context field gets a value: when the source is missing or empty, the text from
		// TextManager for "Unavailable" is used instead, or "NONE" for the keys below.
		if(!string.IsNullOrEmpty(AppController.CurrentLocation)) {
			parameters.location = AppController.CurrentLocation;
		} else {
			parameters.location = TextManager.GetText("Unavailable");
		}
		if(AppController.CurrentChapter != null && AppController.CurrentChapter.data != null && AppController.CurrentChapter.data.chapter != null) {
			string currentTheme = AppController.CurrentChapter.data.chapter.Theme;
			parameters.packageName = currentTheme;

			if(!string.IsNullOrEmpty(currentTheme)) {
				parameters.packageName = AppController.CurrentChapter.data.chapter.Theme;
			} else {
				parameters.packageName = TextManager.GetText("Unavailable");
			}
		} else {
			parameters.packageName = TextManager.GetText("Unavailable");
		}

		// pageNumber is -1 when there is no current page, so a real page always sends 1 or more.
		if(AppController.CurrentPage != null) { 
			// add 1 as pageNumber should start from 1 instead of 0
			parameters.pageNumber = AppController.CurrentPage.Index + 1;
		} else {
			parameters.pageNumber = -1;
		}
		parameters.eventDescriptor = customDescription;

		// A stringValue already set by custom property 4 is kept; only an empty one becomes
		// "NONE".
		if(string.IsNullOrEmpty(parameters.stringValue)) parameters.stringValue = "NONE";
		if(!string.IsNullOrEmpty(ValidationHashCheck.editorKey)) {
			parameters.editorKey = ValidationHashCheck.editorKey;
		} else {
			parameters.editorKey = "NONE";
		}
		if(!string.IsNullOrEmpty(ValidationHashCheck.userToken)) {
			parameters.userToken = ValidationHashCheck.userToken;
		} else {
			parameters.userToken = "NONE";
		}

		// Non-literal values in each case come from the slot whose index equals the parameter's
		// AnalyticsParameterId.
		switch((AnalyticsType)this._analyticsType) {
		case AnalyticsType.EVENT:
			// The property is read as float, scaled, and converted to long with
			// round-to-nearest-even. Value 3 with multiplier 2.5 gives 7.5, sent as 8. A null read
			// becomes 0, because Convert.ToSingle maps null to 0.
			long? valueSource = (this._valueIsLiteral) ? null : (long?)System.Convert.ChangeType((Convert.ToSingle(GetPropertyFromSource(this.unifyDataSource[(int)AnalyticsParameterId.VALUE])) * (this.unifyDataSource[(int)AnalyticsParameterId.VALUE].multiplier)), this.analyticsParameterTypes[AnalyticsParameterId.VALUE]);

			AnalyticsEvents.OnLogEventEventTrigger(this._category, this._action, this._label, (valueSource == null) ? this._value : (long)valueSource, parameters);
			break;

		case AnalyticsType.EXCEPTION:
			AnalyticsEvents.OnLogExceptionEventTrigger(this._analyticsDescription, this._isFatal, parameters);
			break;

		case AnalyticsType.ITEM:
			// Price is converted straight to double with no multiplier. Quantity below is read as
			// float, scaled and rounded to long like VALUE.
			object priceSource = (this._priceIsLiteral) ? null : System.Convert.ChangeType(GetPropertyFromSource(this.unifyDataSource[(int)AnalyticsParameterId.PRICE]), this.analyticsParameterTypes[AnalyticsParameterId.PRICE]);

			object quantitySource = (this._quantityIsLiteral) ? null : (long?)System.Convert.ChangeType((Convert.ToSingle(GetPropertyFromSource(this.unifyDataSource[(int)AnalyticsParameterId.QUANTITY])) * (this.unifyDataSource[(int)AnalyticsParameterId.QUANTITY].multiplier)), this.analyticsParameterTypes[AnalyticsParameterId.QUANTITY]);

			AnalyticsEvents.OnLogItemEventTrigger(this._transactionId, this._analyticsName, this._sku, this._category, this._currencyCode, (priceSource == null) ? this._price : (double)priceSource, (quantitySource == null) ? this._quantity : (long)quantitySource, parameters);

			break;

		case AnalyticsType.SCREEN:
			AnalyticsEvents.OnLogScreenEventTrigger(this._screenName, parameters);
			break;
		
		case AnalyticsType.SOCIAL:
			AnalyticsEvents.OnLogSocialEventTrigger(this._network, this._action, this._target, parameters);
			break;

		case AnalyticsType.TIMING:
			// Same float, scale and round-to-long path as VALUE, applied to the INTERVAL slot.
			long? intervalSource = (this._intervalIsLiteral) ? null : (long?)System.Convert.ChangeType((Convert.ToSingle(GetPropertyFromSource(this.unifyDataSource[(int)AnalyticsParameterId.INTERVAL])) * (this.unifyDataSource[(int)AnalyticsParameterId.INTERVAL].multiplier)), this.analyticsParameterTypes[AnalyticsParameterId.INTERVAL]);
			AnalyticsEvents.OnLogTimingEventTrigger(this._category, this._analyticsName, this._label, (intervalSource == null) ? this._interval : (long)intervalSource, parameters);
			break;
		
		// Tax, revenue and shipping each take their stored double when literal, or otherwise the
		// slot's property converted to double without a multiplier.
		case AnalyticsType.TRANSACTION:
			//No need to serialize doubles
			object taxSource = (this._taxIsLiteral) ? null : System.Convert.ChangeType(GetPropertyFromSource(this.unifyDataSource[(int)AnalyticsParameterId.TAX]), this.analyticsParameterTypes[AnalyticsParameterId.TAX]);

			object revenueSource = (this._revenueIsLiteral) ? null : System.Convert.ChangeType(GetPropertyFromSource(this.unifyDataSource[(int)AnalyticsParameterId.REVENUE]), this.analyticsParameterTypes[AnalyticsParameterId.REVENUE]);
			
			object shippingSource = (this._shippingIsLiteral) ? null : System.Convert.ChangeType(GetPropertyFromSource(this.unifyDataSource[(int)AnalyticsParameterId.SHIPPING]), this.analyticsParameterTypes[AnalyticsParameterId.SHIPPING]);
			
			AnalyticsEvents.OnLogTransactionEventTrigger(this._transactionId, this._affiliation, this._currencyCode, (taxSource == null) ? this._tax : (double)taxSource, (revenueSource == null) ? this._revenue : (double)revenueSource, (shippingSource == null) ? this._shipping : (double)shippingSource, parameters);

			break;

		// An unknown analytics type leaves without sending and without raising the Dispatched
		// event.
		default:
			return;
		}
		// Reached only after one AnalyticsEvents call; name and invoker are both passed to
		// RaiseEvent, as in EnableBehaviour.
		RaiseEvent(evAnalyticsSent);
		RaiseEvent(analyticsSentInvoker);
	}


	//BaseBehaviour integration
	public override string name {
		// Fixed display name for this behaviour; description is empty.
		get { return "Analytics"; }
	}
	
	public override string description {
		get { return string.Empty; }
	}

	/// <summary>
	/// Built lazily on the first get and then reused. Enable and Disable map to the two toggle
	/// methods, and Send Data is gated by triggerSource.
	/// </summary>
	public override Dictionary<string, System.Action> actionsList {
		get { 
			if(this._actionsList == null) {
				this._actionsList = new Dictionary<string, Action> {
					{"Enable Trigger", EnableBehaviour},
					{"Disable Trigger", DisableBehaviour},
					{"Send Data", delegate {
						// When triggerSource is EVENT only, Send Data does nothing, so only the
						// subscribed source event can start a hit.
						if(this._triggerSource != (int)TriggerSource.EVENT) this.TriggerAnalyticsHit();
					}
					}				
				};
			}
			return this._actionsList; 
		} 
	}
	
	/// <summary>
	/// Built on the first get; lists the three event names with null handlers as placeholders.
	/// </summary>
	public override Dictionary<string, EventHandler<System.EventArgs>> eventsList {
		get { 
			if(this._eventsList == null) {
				this._eventsList = new Dictionary<string, EventHandler<System.EventArgs>> {
					{evAnalyticsEnabled, null},
					{evAnalyticsDisabled, null},
					{evAnalyticsSent, null}
				};
			}
			return this._eventsList;
		} 
	}

	/// <summary>
	/// Adds no behaviour of its own; it just runs the base OnAdd.
	/// </summary>
	public override void OnAdd() {
		base.OnAdd();
	}

}
