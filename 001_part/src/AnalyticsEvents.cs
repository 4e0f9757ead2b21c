/*
 * Lets analytics producers such as AnalyticsManager log hits without knowing who sends them: a
 * caller invokes a static trigger method, and the trigger forwards its arguments unchanged to the
 * matching static event. Each of the eight triggers fires only when its event has a subscriber and
 * MasterData.SendAnalyticsData is true. Turning that flag off therefore silences every kind of
 * hit, including the settings event that AnalyticsManager raises once from Update. Handlers attach
 * through the static events, so no instance of this MonoBehaviour is needed for logging.
 */
using UnityEngine;

public class AnalyticsEvents : MonoBehaviour {
	/// <summary>
	/// Receives the GoogleAnalyticsSettings object that AnalyticsManager builds once, with the
	/// device ID, property ID, bundle data and dispatch period.
	/// </summary>
	public delegate void AnalyticsStringEvents(GoogleAnalyticsSettings parameters); 
	public delegate void AnalyticsScreenEvents(string screenName, AnalyticsParameter eventParameters = null); 
	/// <summary>
	/// Optional arguments default to an empty label and a value of -1. The trigger passes these
	/// defaults through as they are, so a handler sees -1 whenever a caller omits the value.
	/// </summary>
	public delegate void AnalyticsEventEvents(string category, string action, string label = "", long value = -1, AnalyticsParameter eventParameters = null); 
	public delegate void AnalyticsExceptionEvents(string description, bool isFatal, AnalyticsParameter eventParameters = null); 
	public delegate void AnalyticsTimingEvents(string category, string name, string label = "", long interval = -1,  AnalyticsParameter eventParameters = null); 
	public delegate void AnalyticsSocialEvents(string network, string action, string target, AnalyticsParameter eventParameters = null); 
	public delegate void AnalyticsTransactionEvents(string transactionId, string affiliation, string currencyCode = "", double tax = -1, double revenue = -1, double shipping = -1, AnalyticsParameter eventParameters = null); 
	public delegate void AnalyticsItemEvents(string transactionId, string name, string sku, string category = "", string currencyCode = "", double price = -1, long quantity = -1, AnalyticsParameter eventParameters = null); 

	public static readonly string UnifyEventsTag = "UnifyEvents";

	/// <summary>
	/// The events are static, so subscriptions belong to the type and not to a scene object; a
	/// handler stays attached until it removes itself.
	/// </summary>
	public static event AnalyticsStringEvents onSetGoogleAnalyticsSettingsEvent;
	public static event AnalyticsScreenEvents onLogScreenEvent;
	public static event AnalyticsEventEvents onLogEventEvent;
	public static event AnalyticsExceptionEvents onLogExceptionEvent;
	public static event AnalyticsTimingEvents onLogTimingEvent;
	public static event AnalyticsSocialEvents onLogSocialEvent;
	public static event AnalyticsTransactionEvents onLogTransactionEvent;
	public static event AnalyticsItemEvents onLogItemEvent;

	public static void OnLogScreenEventTrigger(string screenName, AnalyticsParameter eventParameters = null){
		// Both conditions gate the call: invoking an event with no subscribers would throw a
		// NullReferenceException, and the flag lets one setting suppress every hit.
		if( onLogScreenEvent != null && MasterData.SendAnalyticsData )
			onLogScreenEvent(screenName, eventParameters); 
	}

	public static void OnLogEventEventTrigger(string category, string action, string label = "", long value = -1, AnalyticsParameter eventParameters = null){
		if( onLogEventEvent != null  &&  MasterData.SendAnalyticsData )
			onLogEventEvent(category, action, label, value, eventParameters); 
	}

	public static void OnLogExceptionEventTrigger(string description, bool isFatal, AnalyticsParameter eventParameters = null){
		if( onLogExceptionEvent != null && MasterData.SendAnalyticsData )
			onLogExceptionEvent(description, isFatal, eventParameters); 
	}

	/// <summary>
	/// AnalyticsManager sends page view time through here, with the page location as name and the
	/// elapsed page milliseconds as interval.
	/// </summary>
	public static void OnLogTimingEventTrigger(string category, string name, string label = "", long interval = -1, AnalyticsParameter eventParameters = null){
		if( onLogTimingEvent != null  &&  MasterData.SendAnalyticsData )
			onLogTimingEvent(category, name, label, interval, eventParameters); 
	}

	public static void OnLogSocialEventTrigger(string network, string action, string target, AnalyticsParameter eventParameters = null){
		if( onLogSocialEvent != null  &&  MasterData.SendAnalyticsData )
			onLogSocialEvent(network, action, target, eventParameters); 
	}

	public static void OnLogTransactionEventTrigger(string transactionId, string affiliation, string currencyCode = "", double tax = -1, double revenue = -1, double shipping = -1, AnalyticsParameter eventParameters = null) {
		if ( onLogTransactionEvent != null  &&  MasterData.SendAnalyticsData )
			onLogTransactionEvent(transactionId, affiliation, currencyCode, tax, revenue, shipping, eventParameters); 
	}

	public static void OnLogItemEventTrigger(string transactionId, string name, string sku, string category = "", string currencyCode = "", double price = -1, long quantity = -1, AnalyticsParameter eventParameters = null) {
		 if (onLogItemEvent != null  &&  MasterData.SendAnalyticsData )
			onLogItemEvent(transactionId, name, sku, category, currencyCode, price, quantity, eventParameters); 
	}

	/// <summary>
	/// Settings pass through the same flag, so with it off no subscriber ever receives the device
	/// or property ID.
	/// </summary>
	public static void OnSetGoogleAnalyticsSettingsEventTrigger(GoogleAnalyticsSettings parameters){
		if( onSetGoogleAnalyticsSettingsEvent != null  &&  MasterData.SendAnalyticsData )
			onSetGoogleAnalyticsSettingsEvent( parameters ); 
	}
}
