/*
 * Wraps a camera-driven QR scanner as a component with reset, stop and play actions and one read
 * event. Awake subscribes OnQRCodeRead to the scanner's read event. Start optionally passes a
 * check string to the scanner and, when runOnStart is set, starts the scanner and camera. Each
 * successful read raises the component's event and then acts on the result by stringTarget: either
 * it opens an in-app location taken from a "?URL=" suffix, or it opens an absolute http or https
 * link through Application.OpenURL. The property setters write straight into the referenced scene
 * objects, so those public references must be assigned before any setter runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using ZXing;
using ZXing.QrCode;

public class QRCodeReaderComponent : BaseComponent
{
        #region Exposed Methods
        #region QRCodeReaderConfig

        [SuperTriggerPropertyAttribute(windowSizePropertyName, windowSizePropertyDesc)]
        public Vector2 windowSize
        {
                get { return _windowSize; }
                // The setter resizes cameraWindow at once through UpdateWindow, while the getter
                // only returns the stored value.
                set { _windowSize = value; UpdateWindow(); }
        }

        [SuperTriggerPropertyAttribute(stringTargetPropertyName, stringTargetPropertyDesc)]
        public QRCodeStringTarget stringTarget
        {
                get { return _stringTarget; }
                set{ _stringTarget = value; }
        }

        [SuperTriggerPropertyAttribute(useCameraImageOverflowPropertyName, useCameraImageOverflowPropertyDesc)]
        public bool useCameraImageOverflow
        {
                get { return _useCameraImageOverflow; }
                set
                {
                        _useCameraImageOverflow = value;
                        // The flag is forwarded to the camera service. SetParent with
                        // worldPositionStays false moves the frame panel under the matching on or
                        // off panel and keeps its local position, rotation and scale.
                        deviceCameraService.allowOverflow = value;
                        if(value == true)
                        {
                                frameMarkerPanel.SetParent(overFlowOnPanel.transform,false);
                        }
                        else
                        {
                                frameMarkerPanel.SetParent(overFlowOffPanel.transform,false);
                        }
                }
        }

        [SuperTriggerPropertyAttribute(runOnStartPropertyName, runOnStartPropertyDesc)]
        public bool runOnStart
        {
                get { return _runOnStart; }
                set{  _runOnStart = value;}
        }

        [SuperTriggerPropertyAttribute(useFrameImagePropertyName, useFrameImagePropertyDesc)]
        public bool useFrameImage
        {
                get { return _useFrameImage; }
                set{ _useFrameImage = value;
                        // The frame panel's active state follows the flag directly.
                        frameMarkerPanel.gameObject.SetActive(value);
                }
        }

        #endregion QRCodeReaderConfig

        #region Actions
        /// <summary>
        /// Reset this instance.
        /// </summary>
        [SuperTriggerActionAttribute(resetReaderActionName, resetReaderActionDesc)]
        public void ResetReader()
        {
                // The order matters: the scanner is stopped first and then re-initialized through
                // PlayReader.
                StopReader();
                PlayReader();
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        [SuperTriggerActionAttribute(stopReaderActionName, stopReaderActionDesc)]
        public void StopReader()
        {
                codeScanner.StopScanner();
        }

        /// <summary>
        /// Plays this instance.
        /// </summary>
        [SuperTriggerActionAttribute(playReaderActionName, playReaderActionDesc)]
        public void PlayReader()
        {
                // The scanner is initialized on every call. The camera image is set only while
                // cameraDeviceInitialized is false. Only Start sets that flag, so when runOnStart
                // is off, each PlayReader call sets the camera image again.
                codeScanner.Initialize();
                if(!cameraDeviceInitialized)
                {
                        deviceCameraService.SetCameraImage();
                }
        }

        #endregion Actions
        #endregion Exposed Methods

        #region Exposed Events
        #region QRCodeReader

        /// <summary>
        /// This static name is also the key that eventsList registers for the read event.
        /// </summary>
        public static readonly string evOnReadQRCode = onReadQRCodeEventName;

        [SuperTriggerEventAttribute(onReadQRCodeEventName, onReadQRCodeEventDesc)]
        public event EventHandler<EventArgs> onReadQRCodeEvent
        {
                add     { onReadQRCodeInvoker += value;}
                remove  { onReadQRCodeInvoker -= value;}
        }
        #endregion QRCodeReader
        #endregion Exposed Events

        #region Exposable Names
        #region QRCodeReader

        private const string windowSizePropertyName = "Window Size";
        private const string windowSizePropertyDesc = @"Description for the <b>Window Size</b> property.";

        private const string stringTargetPropertyName = "String Target";
        private const string stringTargetPropertyDesc = @"Description for the <b>String Target</b> property.";

        private const string useCameraImageOverflowPropertyName = "Use Camera Image Overflow";
        private const string useCameraImageOverflowPropertyDesc = @"Description for the <b>Use Camera Image Overflow</b> property.";

        private const string runOnStartPropertyName = "Run on Start";
        private const string runOnStartPropertyDesc = @"Description for the <b>Run on Start</b> property.";

        private const string useFrameImagePropertyName = "Use Frame Image";
        private const string useFrameImagePropertyDesc = @"Description for the <b>Use Frame Image</b> property.";
        
        private const string resetReaderActionName = "Reset Reader";
        private const string resetReaderActionDesc = @"Description for the <b>Reset Reader</b> action.";
        
        private const string stopReaderActionName = "Stop Reader";
        private const string stopReaderActionDesc = @"Description for the <b>Stop Reader</b> action.";
        
        private const string playReaderActionName = "Play Reader";
        private const string playReaderActionDesc = @"Description for the <b>Play Reader</b> action.";

        private const string onReadQRCodeEventName = "On Read QR Code";
        private const string onReadQRCodeEventDesc = @"Description for the <b>On Read QR Code</b> event.";

        #endregion QRCodeReader
        #endregion Exposable Names

        #region Fields
        [HideInInspector][SerializeField]
        private QRCodeStringTarget _stringTarget;
        [HideInInspector][SerializeField]
        private bool _useCameraImageOverflow;

        private EventHandler<EventArgs> onReadQRCodeInvoker;

        public DeviceCameraService deviceCameraService;
        public RectTransform cameraWindow;
        public CodeScanner codeScanner;
        public RectTransform frameMarkerPanel;
        public RectTransform overFlowOnPanel;
        public RectTransform overFlowOffPanel;

        /// <summary>
        /// Becomes true only when Start ran with runOnStart set. PlayReader then skips setting the
        /// camera image again.
        /// </summary>
        bool cameraDeviceInitialized;

        [HideInInspector][SerializeField]
        Vector2 _windowSize = new Vector2(512,512);
        [HideInInspector][SerializeField]
        private bool _runOnStart = true;
        [SerializeField][HideInInspector]
        private bool _useFrameImage = true;
        #endregion Fields

        #region Engine
        protected override void Awake()
        {
                base.Awake();
                // The handler is attached in Awake, before Start can initialize the scanner, so
                // reads from the first scan onward reach OnQRCodeRead.
                codeScanner.QRCodeReadEvent+=OnQRCodeRead;
        }

        protected override void Start()
        {
                base.Start();
                // Only in PAGE mode is the scanner given MasterData.QRCodeURL through
                // SetStringCheck.
                if(stringTarget == QRCodeStringTarget.PAGE)
                {
                        codeScanner.SetStringCheck(MasterData.QRCodeURL);
                }

                if(runOnStart == true)
                {
                        codeScanner.Initialize();
                        deviceCameraService.SetCameraImage();
                        cameraDeviceInitialized=true;
                }
        }

        #endregion Engine

        #region componentHooks

        #region Events

        void OnQRCodeRead (object sender, EventArgs e)
        {
                // Both event raises happen before the result is examined, so subscribers are
                // notified of every read, whatever its content or target.
                RaiseEvent(evOnReadQRCode);
                this.RaiseEvent(onReadQRCodeInvoker);

                // The sender is cast to CodeScanner to read lastResult, so this handler expects
                // the scanner itself to be the sender.
                string lastResult = (sender as CodeScanner).lastResult;
                switch(stringTarget)
                {
                        case QRCodeStringTarget.PAGE:
                                // The text after the last "?URL=" is taken. For example, in
                                // "abc?URL=p1" the last index is 3, and 3+5 skips the five marker
                                // characters, so "p1" is opened. Results without the marker are
                                // ignored. The scanner is reset before the location opens.
                                if(lastResult.LastIndexOf("?URL=") >= 0)
                                {
                                string URL = lastResult.Substring(lastResult.LastIndexOf("?URL=") +5);
                                codeScanner.ResetScanner();
                                AppController.instance.OpenLocation(URL);
                                }
                                break;
                        case QRCodeStringTarget.URL:
                                Uri link;
                                // Only absolute URIs with an http or https scheme are opened. Any
                                // other text, such as a relative path or another scheme, is
                                // ignored.
                                if(Uri.TryCreate(lastResult, UriKind.Absolute, out link) &&
                                   (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                                {
                                        Application.OpenURL(link.AbsoluteUri);
                                }
                                break;

                }
        }

        #endregion

        void UpdateWindow()
        {

                // Width and height are set one after the other. Each call keeps the current
                // anchors and uses the windowSize values directly.
                cameraWindow.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,windowSize.x);
                cameraWindow.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,windowSize.y);
        }

        public override void Reset ()
        {
        }

        public override string name
        {
                get { return "QR Code Reader"; }
        }

        public override void OnInstantiate()
        {
                base.OnInstantiate();
                // The same one-per-page rule as the QR code mark applies. Inactive objects are
                // included, and the count includes this instance.
                QRCodeReaderComponent[] contents = GetPage().GetComponentsInChildren<QRCodeReaderComponent>(true);
                if(contents.Length>1)
                {
                        GameObject.DestroyImmediate(gameObject);
                }

                OnCluster();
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

        protected override void HideColliders_Child(){
        }

        protected override void HideMeshes()
        {
                // Visibility toggles the Canvas on this same GameObject, so that Canvas must exist
                // here.
                base.gameObject.GetComponent<Canvas>().enabled = visibleInHierarchy;
        }
        #endregion

        #region IActionTrigger
        public override Dictionary<string, Action> actionsList 
        {
                get
                { 
                        // Built once and cached. It adds the reset, stop and play actions under
                        // their display names on top of the base actions.
                        if (_actionsList == null)
                                _actionsList = new Dictionary<string, Action> (base.actionsList) { 
                                           { resetReaderActionName,   ResetReader  },
                                           { stopReaderActionName,   StopReader  },
                                           { playReaderActionName,   PlayReader  },
                                };
                        return _actionsList;
                }
        }
        #endregion IActionTrigger
        #region IEventProvider
        public override Dictionary<string,EventHandler<EventArgs>> eventsList 
        {
                get
                { 
                        // Registers the single read event with a null value on top of the base
                        // events.
                        if (_eventsList == null)
                                _eventsList = new Dictionary<string,EventHandler<EventArgs>> (base.eventsList) { 
					{ evOnReadQRCode,   null  },
                                };
                        return _eventsList;
                }
        }
        #endregion IEventProvider
}
