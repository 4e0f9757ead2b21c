/*
 * Opens a configured URL either in the platform's own browser or in an in-app web panel, after
 * optionally evaluating the URL as an expression. OpenURL does all the work: it trims the URL,
 * resolves expressions through ExpressionEvaluator, then branches on browserType. In WEBVIEW mode
 * it gets a panel from PlatformManagerFactory on first use and keeps it in webPanel. CloseWebview,
 * HideWebview and ShowWebview act on that panel and do nothing before it exists. Panel status
 * callbacks become the four WebView events, and an editor gizmo previews where the panel will sit.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0618
public class WWWBehaviour : BaseBehaviour
{
    #region evs-acts-props
    // properties
    [SuperTriggerProperty(urlPropertyName, urlPropertyDesc)]
    public string url
    {
        get { return _url; }
        set { _url = value; }
    }
    /// <summary>
    /// Raw URL text. It may hold an expression, which OpenURL evaluates before use.
    /// </summary>
    [HideInInspector] [SerializeField] private string _url = string.Empty;
    const string urlPropertyName = "URL";
    const string urlPropertyDesc = "Description for the <b>URL</b> property.";
    
    [SuperTriggerProperty(browserTypePropertyName, browserTypePropertyDesc)]
    public BrowserType browserType
    {
        get { return _browserType; }
        set { _browserType = value; }
    }
    /// <summary>
    /// Serialized with the enum's first value, NATIVE, unless set otherwise.
    /// </summary>
    [HideInInspector] [SerializeField] private BrowserType _browserType;
    const string browserTypePropertyName = "Browser Type";
    const string browserTypePropertyDesc = "Description for the <b>Browser Type</b> property.";

    [SuperTriggerProperty(webviewToolbarPropertyName, webviewToolbarPropertyDesc)]
    public bool webviewToolbar
    {
        get { return _webviewToolbar; }
        set { _webviewToolbar = value; }
    }
    /// <summary>
    /// Passed straight to OpenPanel as the toolbar flag. It only matters in WEBVIEW mode.
    /// </summary>
    [HideInInspector] [SerializeField] private bool _webviewToolbar = true;
    const string webviewToolbarPropertyName = "WebView Toolbar";
    const string webviewToolbarPropertyDesc = "Description for the <b>WebView Toolbar</b> property.";

    [SuperTriggerProperty(webviewRectPropertyName, webviewRectPropertyDesc)]
    public Rect webviewRect
    {
        get { return _webviewRect; }
        set { _webviewRect = value; }
    }
    /// <summary>
    /// Panel rectangle in fractions of the screen. The default (0,0,1,1) covers the whole screen,
    /// and OnDrawGizmos treats y as counted from the top.
    /// </summary>
    [HideInInspector] [SerializeField] Rect _webviewRect = new Rect(0, 0, 1, 1);
    const string webviewRectPropertyName = "WebView Rect";
    const string webviewRectPropertyDesc = "Description for the <b>WebView Rect</b> property.";

    /// <summary>
    /// Editor-only switch for the preview cube drawn in OnDrawGizmos. Unlike the other settings, it
    /// carries no SuperTriggerProperty attribute.
    /// </summary>
    [HideInInspector] [SerializeField] bool _webviewPreviewGizmo = true;
    public bool webviewPreviewGizmo
    {
        get { return _webviewPreviewGizmo; }
        set { _webviewPreviewGizmo = value; }
    }

    // actions
    [SuperTriggerAction(openURLActionName, openURLActionDesc)]
    public void OpenURL()
    {
        // A null or empty URL skips everything and only logs a warning against this object.
        if(!string.IsNullOrEmpty(url)) {
            // expression
            string formattedExpression = this.url.Trim();
            // Only text that ExpressionEvaluator accepts is evaluated and replaced by its result.
            // Otherwise the trimmed URL is used as it is.
            if(ExpressionEvaluator.instance.IsValidExpression(formattedExpression)){                
                UnifyDebugger.Log("Evaluating URL: " + formattedExpression);
                string evaluated;
                ExpressionEvaluator.instance.Evaluate(formattedExpression, out evaluated);
                UnifyDebugger.Log("Evaluated to: " + evaluated);
                formattedExpression = evaluated;
            }
            
            if(this.browserType == BrowserType.NATIVE) {
                if(Application.isWebPlayer) {
                    // Backslashes are escaped before single quotes, so the quote escapes are not
                    // doubled afterwards. For example, it's\x becomes it\'s\\x, which stays inside
                    // the single-quoted JavaScript string passed to window.open.
                    string escapedUrl = (formattedExpression ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                    Application.ExternalEval("window.open('" + escapedUrl + "','_blank');");
                } else {                        
                    // Outside a web player, the URL goes to Application.OpenURL, which hands it to
                    // the system's URL handler.
                    Application.OpenURL(formattedExpression);
                }
            } else if(this.browserType == BrowserType.WEBVIEW) {
                // Created on the first WEBVIEW open and kept, so later opens and the Close, Hide
                // and Show actions all use the same panel.
                if(webPanel == null) webPanel = PlatformManagerFactory.GetWebPanel();
                webPanel.OpenPanel(formattedExpression, this.webviewRect, this.webviewToolbar, 
                (PIWebPanel.PanelStatus status) => {
                    UnifyDebugger.Log("PanelStatus: " + status);
                    switch(status) {
                        case PIWebPanel.PanelStatus.LOAD_BEGAN:
                            // As in the other branches, each event is raised by name and also
                            // through its delegate.
                            RaiseEvent(webviewLoadBeganEventName);
                            RaiseEvent(webviewLoadBeganInvoker);
                            break;
                        case PIWebPanel.PanelStatus.SHOW:
                            RaiseEvent(webviewOpenedEventName);
                            RaiseEvent(webviewOpenedInvoker);
                            break;
                        case PIWebPanel.PanelStatus.HIDE:
                            RaiseEvent(webviewClosedEventName);
                            RaiseEvent(webviewClosedInvoker);
                            break;
                        case PIWebPanel.PanelStatus.ERROR:
                            RaiseEvent(webviewErrorEventName);
                            RaiseEvent(webviewErrorInvoker);
                            break;
                    }                        
                });
            }
        } else {
            UnifyDebugger.LogWarning("WWW: invalid empty URL.", gameObject);
        }
    }
    const string openURLActionName = "Open URL";
    const string openURLActionDesc = "Opens and loads the configured page on the browser (native or WebView).";
    
    [SuperTriggerAction(closeWebviewActionName, closeWebviewActionDesc)]
    public void CloseWebview()
    {
        // This and the Hide and Show actions are no-ops until OpenURL has created webPanel in
        // WEBVIEW mode.
        if(webPanel != null) webPanel.ClosePanel();
    }
    const string closeWebviewActionName = "Close WebView";
    const string closeWebviewActionDesc = "Closes and unloads the WebView frame.";
  
    [SuperTriggerAction(hideWebviewActionName, hideWebviewActionDesc)]
    public void HideWebview()
    {
        if(webPanel != null) webPanel.HidePanel();
    }
    const string hideWebviewActionName = "Hide WebView";
    const string hideWebviewActionDesc = "Hides the WebView frame without unloading it.";
  
    [SuperTriggerAction(showWebviewActionName, showWebviewActionDesc)]
    public void ShowWebview()
    {
        if(webPanel != null) webPanel.ShowPanel();
    }
    const string showWebviewActionName = "Show WebView";
    const string showWebviewActionDesc = "Shows the previously hidden WebView withoud reloading it.";
  
    // events
    [SuperTriggerEvent(webviewOpenedEventName, webviewOpenedEventDesc)]
    public event System.EventHandler<System.EventArgs> webviewOpenedEvent
    {
        add { webviewOpenedInvoker += value; }
        remove { webviewOpenedInvoker -= value; }
    }
    const string webviewOpenedEventName = "WebView Opened";
    const string webviewOpenedEventDesc = "Description for the <b>WebView Opened</b> event.";
  
    [SuperTriggerEvent(webviewClosedEventName, webviewClosedEventDesc)]
    public event System.EventHandler<System.EventArgs> webviewClosedEvent
    {
        add { webviewClosedInvoker += value; }
        remove { webviewClosedInvoker -= value; }
    }
    const string webviewClosedEventName = "WebView Closed";
    const string webviewClosedEventDesc = "Description for the <b>WebView Closed</b> event.";
  
    [SuperTriggerEvent(webviewLoadBeganEventName, webviewLoadBeganEventDesc)]
    public event System.EventHandler<System.EventArgs> webviewLoadBeganEvent
    {
        add { webviewLoadBeganInvoker += value; }
        remove { webviewLoadBeganInvoker -= value; }
    }
    const string webviewLoadBeganEventName = "WebView Load Began";
    const string webviewLoadBeganEventDesc = "Description for the <b>WebView Load Began</b> event.";
  
    [SuperTriggerEvent(webviewErrorEventName, webviewErrorEventDesc)]
    public event System.EventHandler<System.EventArgs> webviewErrorEvent
    {
        add { webviewErrorInvoker += value; }
        remove { webviewErrorInvoker -= value; }
    }
    const string webviewErrorEventName = "WebView Error";
    const string webviewErrorEventDesc = "Description for the <b>WebView Error</b> event.";

    /// <summary>
    /// Backing delegates for the four public events. They stay null until something subscribes.
    /// </summary>
    private System.EventHandler<System.EventArgs> webviewOpenedInvoker;
    private System.EventHandler<System.EventArgs> webviewClosedInvoker;
    private System.EventHandler<System.EventArgs> webviewLoadBeganInvoker;
    private System.EventHandler<System.EventArgs> webviewErrorInvoker;
  
    // others
    PIWebPanel webPanel;
    
    #endregion
    
    #region base-overload-behaviour
    void Start()
    {
  
    }
  
    /// <summary>
    /// Editor description is the raw, unevaluated URL in brackets. For example, page.html gives
    /// "[page.html]".
    /// </summary>
    string GetDescription() {
        string description = "["+url+"]";
        return description;
    }
  
    /// <summary>
    /// NATIVE hands the URL to the platform browser or the web player page. WEBVIEW shows it in the
    /// in-app panel.
    /// </summary>
    public enum BrowserType
    {
        NATIVE,
        WEBVIEW
    }
  
    void OnDrawGizmos() {
        // Drawn only in WEBVIEW mode with the preview switch on, and only once a main camera is
        // known.
        if(this.browserType == BrowserType.WEBVIEW && webviewPreviewGizmo) {
            if(AppController.mainCameraInUse == null) return;
            
            // Gizmos are drawn in the local space of the transform returned by
            // myComponent.GetPage(), so the cube follows that page.
            Gizmos.matrix = myComponent.GetPage().transform.localToWorldMatrix;
            
            Gizmos.color = new Color(0f, 0f, 0.5f, 0.5f);
  
            // Visible world size of the orthographic camera: height is twice orthographicSize, and
            // width is that height times aspect. For example, size 5 and aspect 1.6 give (16, 10).
            Vector2 orthoSize = new Vector2(AppController.mainCameraInUse.aspect*AppController.mainCameraInUse.orthographicSize*2f, AppController.mainCameraInUse.orthographicSize*2f);
  
            Rect webRect = new Rect();
            webRect.width = this.webviewRect.width * orthoSize.x;
            webRect.height = this.webviewRect.height * orthoSize.y;
            // Converts the normalized rect to a world rect centred on the origin, with y flipped.
            // With orthoSize (16,10), rect (0.5,0,0.5,0.5) gives width 8, height 5, x = 8 - 8 = 0
            // and y = 0 - 0 - 5 + 5 = 0, so the cube fills the top-right quarter.
            webRect.x = 0 + this.webviewRect.x * orthoSize.x - orthoSize.x / 2;
            webRect.y = 0 - this.webviewRect.y * orthoSize.y - orthoSize.y / 2 + (1-this.webviewRect.height)*orthoSize.y;
            
            // Depth is the camera's z position plus 50, taken in the page space set above.
            Vector3 center = new Vector3(webRect.center.x, webRect.center.y, AppController.mainCameraInUse.transform.position.z + 50);
            Vector3 size = new Vector3(webRect.size.x, webRect.size.y, 1);
            
            Gizmos.DrawCube(center, size);
        }
    }
    public override string name
    {
        get { return "WWW"; }
    }
    public override string description
    {
        get { return GetDescription(); }
    }
    public override Dictionary<string, System.Action> actionsList
    {
        get
        {
            // Built once and cached in the inherited _actionsList. The keys are the same display
            // names the action attributes use.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, System.Action>()
                {
                    {openURLActionName, OpenURL},
                    {closeWebviewActionName, CloseWebview},
                    {hideWebviewActionName, HideWebview},
                    {showWebviewActionName, ShowWebview}
                };
            }
            return _actionsList;
        }
    }
    public override System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                // Registers the four event names with null handlers, keyed by the strings the
                // panel callback raises.
                _eventsList = new Dictionary<string, System.EventHandler<System.EventArgs>>()
                {
                    {webviewOpenedEventName, null},
                    {webviewClosedEventName, null},
                    {webviewLoadBeganEventName, null},
                    {webviewErrorEventName, null}
                };
            }
            return _eventsList;
        }
    }
    #endregion
    
    #region autotrigger-source
    /// <summary>
    /// Points auto-triggering at OpenURL. The key is the method name taken from a delegate,
    /// "OpenURL", and it is resolved by reflection as a METHOD.
    /// </summary>
    public override SuperTriggerDataSource GetAutotriggerActionSource()
    {
        SuperTriggerDataSource currStd = new SuperTriggerDataSource();
  
        currStd.obj = this;
        currStd.key = (new System.Action(OpenURL)).Method.Name;
        currStd.reflectionType = SuperTriggerReflectionType.METHOD;
  
        return currStd;
    }
    #endregion
}
#pragma warning restore 0618
