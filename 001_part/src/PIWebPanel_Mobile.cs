using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Webpanel interface implementation for the mobile platform. 
/// Invokes events in either the native iOS (iWebView.h & iWebView.mm) or the Android part in order to open a WebView on top of Unity.
/// </summary>
public class PIWebPanel_Mobile : PIWebPanel
{

    public static event EventHandler<WebPanelRequestArgs> OpenPanelRequest
    {
        add { OpenPanelInvoker += value; }
        remove { OpenPanelInvoker -= value; }
    }
    public static event EventHandler<EventArgs> ClosePanelRequest
    {
        add { ClosePanelInvoker += value; }
        remove { ClosePanelInvoker -= value; }
    }
    public static event EventHandler<EventArgs> ShowPanelRequest
    {
        add { ShowPanelInvoker += value; }
        remove { ShowPanelInvoker -= value; }
    }
    public static event EventHandler<EventArgs> HidePanelRequest
    {
        add { HidePanelInvoker += value; }
        remove { HidePanelInvoker -= value; }
    }
    public static event EventHandler<WebPanelRequestArgs> OpenFileRequest
    {
        add { OpenFileInvoker += value; }
        remove { OpenFileInvoker -= value; }
    }

    static EventHandler<WebPanelRequestArgs> OpenPanelInvoker;
    static EventHandler<EventArgs> ClosePanelInvoker;
    static EventHandler<EventArgs> ShowPanelInvoker;
    static EventHandler<EventArgs> HidePanelInvoker;
    static EventHandler<WebPanelRequestArgs> OpenFileInvoker;

    /// <summary>
    /// Opens a new WebViewPanel. The variable toolbar is not used because there is no such element.
    /// Instead a fixed closing button is added to use as toolbar.
    /// The Action gets called as soon as the panel has finished loading. The parameter is used to return the panels' status.
    /// </summary>
    /// <param name="url">The webpage url which should be loaded with the panel.</param>
    /// <param name="viewport">The size of the panel. Ignored on the current implementation.</param>
    /// <param name="toolbar">If <c>true</c> a toolbar is shown. Value is ignored.</param>
    /// <param name="action">The action which informs about the current panel status (Success, Failure).</param>
    public override void OpenPanel(string url, Rect viewport, bool toolbar, Action<PanelStatus> action)
    {
        // SchemeEvaluator is passed along so the native view can hand scheme URLs back; a panel
        // request carries an empty MIME type.
        if (OpenPanelInvoker != null)
            OpenPanelInvoker(this, new WebPanelRequestArgs(url, viewport, toolbar, action, SchemeEvaluator, string.Empty));
    }

	/// <summary>
	/// Closes the panel.
	/// </summary>
	public override void ClosePanel()
    {
        if (ClosePanelInvoker != null)
            ClosePanelInvoker(this, EventArgs.Empty);
    }

	/// <summary>
	/// Shows the WebViewPanel but doesnt open it.
	/// </summary>
	public override void ShowPanel()
    {
        if (ShowPanelInvoker != null)
            ShowPanelInvoker(this, EventArgs.Empty);
    }

	/// <summary>
	/// Hides the WebViewPanel but does not close it.
	/// </summary>
	public override void HidePanel()
    {
        if (HidePanelInvoker != null)
            HidePanelInvoker(this, EventArgs.Empty);
    }

	/// <summary>
	/// Opens a panel to view a local file.
	/// </summary>
	/// <param name="url">The file url path is required.</param>
	/// <param name="viewport">The panel size is ignored.</param>
	/// <param name="toolbar">The toolbar argument is ignored.</param>
	/// <param name="action">The action gets called as soon as the panel has finished loading. The parameter is used to return the panels' status.</param>
	/// <param name="mymeType">Depreceated... The MymeType is detected automatically</param>
	public override void OpenFile(string url, Rect viewport, bool toolbar, Action<PanelStatus> action, string mymeType)
    {
        if (OpenFileInvoker != null)
            OpenFileInvoker(this, new WebPanelRequestArgs(url, viewport, toolbar, action, SchemeEvaluator, mymeType));
    }


    /// <summary>
    /// Scheme request handler.
    /// </summary>
    /// <param name="message"></param>
    void SchemeEvaluator(string message)
    {
        UnifyDebugger.Log("PIWebPanel_Mobile.SchemeEvaluator: " + message);

		// The message is logged before this check, so empty messages still appear in the log.
		if (string.IsNullOrEmpty(message))
			return;

        // Both parsers run on every message. A message in one format fails the other parser's
        // pattern and logs a "does not match" error.
        SchemeParser_legacy(message);
		SchemeParser(message);
    }

    /// <summary>
    /// Processes a scheme request. 
    /// Currently supported:
    /// 	1. openurl requests (legacy)
    /// </summary>
    /// <param name="message"></param>
    void SchemeParser_legacy(string message)
    {
        // The scheme is inserted as regex text, so it must contain no regex metacharacters, and
        // with IgnorePatternWhitespace any spaces in it are ignored. For example,
        // "<scheme>://openurl(target)" gives call "openurl" and args "target".
        string pattern = "^" + AppController.UnifyURLScheme + "://(?<call>.+)\\((?<args>.*)\\)$";
		System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern,
                    System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace
					| System.Text.RegularExpressions.RegexOptions.ExplicitCapture);

        System.Text.RegularExpressions.Match m = r.Match(message);

        if (!m.Success)
        {
            UnifyDebugger.LogError("Scheme pattern does not match.");
            return;
        }

        try
        {
            string call = m.Groups["call"].Value.Trim();
            string args = m.Groups["args"].Value.Trim();

            // The call name is compared case-insensitively, and any call other than openurl is
            // ignored without a log entry.
            if (call.ToLower() == "openurl")
            {
                Application.OpenURL(args);
            }

        }
        catch (Exception)
        {
            UnifyDebugger.LogError("Could not parse received URL scheme.");
        }

    }

    /// <summary>
    /// Processes a scheme request. 
    /// The path is passed as content type and the url decoded query arguments are
    /// forwarded as push data.
    /// </summary>
    /// <param name="message"></param>
    void SchemeParser(string message)
    {
        // The call group is greedy, so it runs up to the last '?'. For example,
        // "<scheme>://page/info?a=1&b=x%20y" gives contentType "page/info" and data {a: "1", b: "x
        // y"}.
        string pattern = "^" + AppController.UnifyURLScheme + "://(?<call>.*)\\?(?<args>.*)$";
        
        System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern,
                    System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace
                    | System.Text.RegularExpressions.RegexOptions.ExplicitCapture);

        System.Text.RegularExpressions.Match m = r.Match(message);

        if (!m.Success)
        {
            UnifyDebugger.LogError("Scheme pattern does not match.");
            return;
        }

        try
        {
            string contentType = m.Groups["call"].Value.Trim();
            string args = m.Groups["args"].Value.Trim();

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add(MessageReceiver.contentTypeVariableName, contentType);

            // Each parameter needs an '='. An empty query, a parameter without '=', or a duplicate
            // key (including one equal to the content type name) throws and is caught below, so
            // the whole message is dropped.
            foreach (string param in args.Split('&'))
            {
                string key = param.Split('=')[0];
                // Only the text between the first and second '=' is kept, so "a=b=c" stores "b".
                string val = param.Split('=')[1];

                //text must be url encoded
                val = WWW.UnEscapeURL(val, System.Text.Encoding.UTF8);

                data.Add(key, val);
            }

            // This is reached only when every parameter parsed, so the push event never receives
            // partial data.
            PushEvents.OnPushReceivedWithApplicationOpenedEventTrigger(data);

        }
        catch (Exception)
        {
            UnifyDebugger.LogError("Could not parse received URL scheme.");
        }

    }
}


/// <summary>
/// The WebViewRequestArgs is used to trigger WebViewPanel operations. 
/// </summary>
public class WebPanelRequestArgs : EventArgs
{
    public string url { get; private set; }
    public Rect rect { get; private set; }
    public bool toolbar { get; private set; }
    public Action<PIWebPanel.PanelStatus> action { get; private set; }
    /// <summary>
    /// Called with scheme URLs coming from the web view; it runs the parsers that may open URLs or
    /// raise push events.
    /// </summary>
    public Action<string> schemeEvaluator { get; private set; }
    public string mymeType { get; private set; }

    public WebPanelRequestArgs(string url, Rect rect, bool toolbar, Action<PIWebPanel.PanelStatus> action, Action<string> schemeEvaluator, string mymeType)
    {
        this.url = url;
        this.rect = rect;
        this.toolbar = toolbar;
        this.action = action;
        this.schemeEvaluator = schemeEvaluator;
        this.mymeType = mymeType;
    }
}
