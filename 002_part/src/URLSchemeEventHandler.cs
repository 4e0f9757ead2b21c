using System; 
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// URL Scheme event handler. Provides to the Plugin the external input in which the application was
/// opened. If Application is open, OnGetURLSchemeRequested is called by the Plungin. If hasn't been initiated,
/// Start function provides the input, when Application Pauses and resumes provides the input
/// too.
/// </summary>
public class URLSchemeEventHandler : MonoBehaviour
{
	/// <summary>
	/// The URL scheme wrapper.
	/// </summary>
	private MD_URLScheme wrapper;

	/// <summary>
	/// Whether Start has already run.
	/// </summary>
	private bool started;

	// Add the GetURLRequest event.
	private void OnEnable ()
	{
		// Subscribed while the component is enabled, so the plugin can pull the current parameters
		// into args.obj on request.
		PIURLScheme_Mobile.GetURLSchemeRequest += OnGetURLSchemeRequested;
	}

	// Remove the GetURLRequest event.
	private void OnDisable ()
	{
		// Unsubscribe on disable so the static event keeps no reference to a destroyed handler.
		PIURLScheme_Mobile.GetURLSchemeRequest -= OnGetURLSchemeRequested;
	}

	/// <summary>
	/// Provides the  comes from external call before the App was initiated.
	/// This method uses the wrapper to get the input sources and create an
	/// open event.
	/// </summary>
	private void Start()
	{
		ProcessURLScheme ();
		// Set only after the first parse, so a link present at launch goes to the
		// application-closed trigger.
		started = true;
	}

	// Note: if started is false, when this event is triggered some app code might not being started yet,
	//		 What makes the code trigger errors in the OnPushReceivedWithApplicationClosedEventTrigger function

	/// <summary>
	/// Provides the input when the App is paused or resumed. This method uses the wrapper to get the input
	/// sources and create an open event.
	/// </summary>
	/// <param name="applicationPaused">If set to <c>true</c> application paused.</param>
	void OnApplicationPause(bool applicationPaused)
	{
		// Only on resume; pausing produces no event.
		if(!applicationPaused)
			ProcessURLScheme ();
	}

	/// <summary>
	/// Called when an event of OnGetURLSchemeRequested is triggered by the URLScheme Plugin. This method
	/// uses the wrapper to get the input sources and create an open event.
	/// </summary>
	/// <param name="sender">Whom sent this event.</param>
	/// <param name="args">Other arguments.</param>
	void OnGetURLSchemeRequested(object sender, URLSchemeRequestArgs args)
	{
		string parameters = GetURLSchemeParameters ();

		// Writes into the shared args object, which is how the plugin receives the result.
		args.obj = parameters;
	}

	/// <summary>
	/// Process the URL scheme to send a input event.
	/// </summary>
	void ProcessURLScheme()
	{
		string parameters = GetURLSchemeParameters ();

		// Create a PushMessage (actually a dictionary)
		SchemeParser (parameters);
	}

	/// <summary>
	/// Gets the URL scheme parameters. An empty string is returned when
	/// there is no input.
	/// </summary>
	/// <returns>The URL scheme parameters.</returns>
	string GetURLSchemeParameters()
	{
		string parameters = "";
		// Logged before the empty check, so the log shows the value even when nothing is returned.
		Debug.Log ("GetURLSchemeParameters: parameters = " + parameters);


		if (string.IsNullOrEmpty (parameters))
			return string.Empty;
		else
			return parameters;
	}

	/// <summary>
	/// Parses the scheme sent to the application, trying to find a patterns such as 
	/// call=Scanner&action=home. Invalid calls are ignored.
	/// </summary>
	/// <param name="message">Scheme.</param>
	public void SchemeParser(string message)
	{
		if (string.IsNullOrEmpty (message))
			return;
		
		string parsingPattern = "^"+AppController.UnifyURLScheme+":\\/\\/(?<call>.*)\\?(?<args>.*)$";

		Regex reg = new Regex (parsingPattern, RegexOptions.IgnorePatternWhitespace | RegexOptions.ExplicitCapture);
		// Confirm the match is successful
		Match match = reg.Match (message);
		// A non-matching link is logged and dropped without firing any push event.
		if (!match.Success) 
		{
			Debug.LogError ("Scheme pattern does not match.");
			return;
		}

		try
		{
			string call = match.Groups["call"].Value.Trim();
			string args = match.Groups["args"].Value.Trim(); 

			// Send the push event to be processed
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			// Add content type
			parameters.Add (MessageReceiver.contentTypeVariableName, call);

			// Split params adding to the dictionary
			string[] paramsArray = args.Split('&');
			foreach(var param in paramsArray)
			{
				// A pair without '=' makes index 1 throw, and a repeated key makes Add throw.
				// Either way the whole link is dropped by the catch below. Text after a second '='
				// is lost.
				string key = param.Split('=')[0];
				string value = param.Split('=')[1];
				parameters.Add (key, WWW.UnEscapeURL(value, System.Text.Encoding.UTF8));
			}

			// Before Start has finished, parts of the app may not be ready, so the closed-app
			// trigger is used instead.
			if (started) 
				PushEvents.OnPushReceivedWithApplicationOpenedEventTrigger (parameters);
			else 
				PushEvents.OnPushReceivedWithApplicationClosedEventTrigger (parameters);
		}
		catch(Exception)
		{
			Debug.LogError ("Could not parse received URL scheme.");
		}
	}
}
