/*
 * Drives a login panel that checks an access key against ValidationHashCheck, stores accepted keys
 * in an encrypted XML record in PlayerPrefs, and opens the app once a key passes. On Start, if
 * login is not required it proceeds at once. Otherwise a coroutine waits for LoginUpdateController
 * to finish fetching validation data and then re-checks the last stored key. A manual check goes
 * through Authenticate, AuthenticateTimeoutRoutine and CheckAndSaveUserKey, and a pass schedules
 * ProceedAuthentication through an iTween timer. Update polls the update controller's state to
 * retry failed downloads and switch the update button, while ChangeCheckStatus animates the
 * message panel and button for each outcome.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using UnityEngine.UI;
using UnityEngine.Events;

public class LoginController : MonoBehaviour
{
    /// <summary>
    /// Length a typed key must reach before KeyInputChanged flags it for checking; it follows
    /// ValidationHashCheck.numberOfDigits, so the two stay in step.
    /// </summary>
    private static int keySize
    {
        get
        {
            return ValidationHashCheck.numberOfDigits;
        }
    }
    /// <summary>
    /// PlayerPrefs entry that holds the serialized key record; outside the web player its value is
    /// hex text of AES-encrypted XML.
    /// </summary>
    private static readonly string keyUserPreference = "accessKeyPreference";
    /// <summary>
    /// Names used in that XML record: one KeysLogin element holding a Key element per stored key,
    /// each with FirstEntry and LastEntry attributes.
    /// </summary>
    private static readonly string loginDataKey = "KeysLogin";
    private static readonly string singleLoginDataEntry = "Key";

    /// <summary>
    /// Hex-encoded AES key and IV used by both InsertLoginKey and CheckKeyRecord; the two methods
    /// must use the same pair or a stored record cannot be read back.
    /// </summary>
    private static readonly string prefKey = "REPLACE_WITH_64_HEX_CHAR_KEY";
    private static readonly string prefIV = "REPLACE_WITH_32_HEX_CHAR_IV";

    public delegate void LoginFeedback(string message);

    public enum LoginStatus : int
    {
        UNIDENTIFIED = 0,
        IDENTIFIED = 1,
    }
    /// <summary>
    /// Static, so it is visible to callers of CheckAuthentication from anywhere; only
    /// ProceedAuthentication sets it, and nothing here clears it.
    /// </summary>
    private static bool authenticated = false;
    /// <summary>
    /// True once the app controller has started and either login is turned off in MasterData or a
    /// key has been accepted in this run.
    /// </summary>
    public static bool CheckAuthentication()
    {
        return (AppController.instance.appControllerStarted && (!MasterData.Login || authenticated));
    }

    public InputField userInput;
    public InputField keyInput;

    public Image errorMessageImage;
    public Text errorMessageText;
    public LayoutElement errorMessageLayoutElement;
    public LayoutElement checkButtonLayoutElement;
    public float updateAnimationPeriod = 1.5f;

    public GameObject updateWarningMessageGameObject;
    public Button authenticateButton;
    public Button updateButton;
    public Animator authenticateButtonAnimator;
    public Animator updateButtonAnimator;

    public float messagePanelHeight = 90;
    public CanvasGroup animationCanvasGroup;
    public Color errorColor = Color.red;
    public Color passColor = new Color(68f / 255f, 169f / 255f, 68f / 255f, 1.0f);
    public Color neutralColor = Color.white;

    public Text updateWarningMessage;

    public TextAsset emailForm;

    public Text requestKeyText;
    public Text updateText;
    public Text requestKeyLabelText;
    public Text supportLinkText;
    public Text authenticateText;
    public Text onChechStoredKeyText;

    public MessageEvent onLoginSuccessEvent;
    public MessageEvent onLoginFailEvent;
    public UnityEvent onLoginAuthenticatedEvent;
    public UnityEvent onLoginNoDeviceMatchEvent;
    public UnityEvent onLoginValidButNotAuthenticatedEvent;
    public UnityEvent onLoginExpiredEvent;
    public UnityEvent onLoginInvalidEvent;
    public UnityEvent onLoginValidationFilesExpiredEvent;

    public CanvasGroup loginCanvasGroup;

    /// <summary>
    /// Becomes IDENTIFIED whenever ChangeCheckStatus reports a positive status, even one with an
    /// empty message; keyInputCheckRoutine polls until that happens.
    /// </summary>
    private LoginStatus status;
    private bool applyNewArrowMoviment = true;
    private System.Random randomValue = new System.Random();

    /// <summary>
    /// Set by KeyInputChanged when the typed key reaches keySize and cleared by
    /// keyInputCheckRoutine when it runs the check, so each full-length edit is checked once.
    /// </summary>
    bool checkKeyInput = false;

    /// <summary>
    /// Seconds between retries of the server version fetch while the update controller reports
    /// FAILED; Update adds frame time to retryConnectionTimer and compares it with this period.
    /// </summary>
    private float retryConnectionPeriod = 8.0f;
    private float retryConnectionTimer = 0.0f;

    /// <summary>
    /// updateAnimationActive is true while CheckValidationUpdate's timed animation runs;
    /// checkUpdateButton records that the animation ended before the download reached UPDATED or
    /// FAILED, so Update can re-enable the button later.
    /// </summary>
    private bool updateAnimationActive = false;
    private bool checkUpdateButton = false;
    /// <summary>
    /// True after a valid but unauthenticated key with trial days left; it turns the next
    /// Authenticate into a trial unlock.
    /// </summary>
    private bool trialActive = false;

    /// <summary>
    /// True while the special update button for an unauthenticated key is shown; it stops Update
    /// from replacing that button with the plain Updated state.
    /// </summary>
    private bool enableUpdateButton = false;

    void Awake()
    {
        requestKeyText.text = TextManager.GetText("Request Key");
        updateText.text = TextManager.GetText("Update");
        requestKeyLabelText.text = TextManager.GetText("Don't you have a key? Request one at the button below. Don't forget to identify yourself and to provide the reason of the request.");
        supportLinkText.text = TextManager.GetText("http://support.vendor.example");
        updateWarningMessage.text = TextManager.GetText("Could not update the validation system");
        authenticateText.text = TextManager.GetText("Authenticate");
        onChechStoredKeyText.text = TextManager.GetText("AUTHENTICATING");

        // Starts the message strip neutral and hides the update warning and button until Update or
        // a check result shows them.
        errorMessageImage.color = neutralColor;
        updateWarningMessage.transform.parent.gameObject.SetActive(false);
        updateButton.gameObject.SetActive(false);
    }

    public void KeyInputChanged()
    {
        // Any edit made after trial mode was offered leaves trial mode, restores the button text
        // and collapses the message, so a changed key is checked from scratch.
        if (trialActive)
        {
            trialActive = false;
            authenticateText.text = TextManager.GetText("Authenticate");
            ChangeCheckStatus(true, string.Empty, false, 1);
        }

        // Only an exact length match flags the key; longer or shorter text leaves the flag as it
        // was.
        if (keyInput.text.Length == keySize)
        {
            checkKeyInput = true;
        }
    }
    /// <summary>
    /// Authenticate from the login panel.
    /// </summary>
    public void Authenticate()
    {
        // In trial mode the key is not checked again: the trial is registered, the key stored, and
        // the app opens after 2.5 seconds with the days-left message shown.
        if (trialActive)
        {
            ChangeCheckStatus(true, TextManager.GetText("You have") + " " + ValidationHashCheck.GetTrialDaysLeft() + " " + TextManager.GetText("days left."), true, 1);
            ValidationHashCheck.RegisterTrial(keyInput.text);
            InsertLoginKey(keyInput.text);
            DeployProceedTimer(2.5f);
        }
        else
        {
            // Clears the message and locks input until the coroutine runs the check;
            // CheckAndSaveUserKey unlocks both again when the key fails.
            ChangeCheckStatus(true, string.Empty, false, 1);

            keyInput.interactable = false;
            authenticateButton.interactable = false;
            StartCoroutine(AuthenticateTimeoutRoutine());
        }
    }

    public void SendRequestEmail()
    {
        string uniqueId = string.Empty;
        // Builds the same device id as Start: on Windows from WinUniqueIdGenerator, elsewhere
        // Unity's device identifier with dashes removed, both upper-cased, then puts it in place
        // of the $$DeviceID$$ token in the email template.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            uniqueId = WinUniqueIdGenerator.GetUniqueId().ToUpper();
        }
        else
        {
            uniqueId = SystemInfo.deviceUniqueIdentifier.Replace("-", string.Empty).ToUpper();
        }
        SendMail.OnSendMailButtonPressed(MasterData.LoginFeedbackMail, SendMail.UnifySubjectTag + TextManager.GetText("Key Request"), emailForm.text.Replace("$$DeviceID$$", uniqueId));
    }

    public void CheckValidationUpdate()
    {
        ChangeCheckStatus(true, string.Empty, false, 1);

        // The tween drives no property; it only waits updateAnimationPeriod seconds, 1.5 by
        // default, before calling OnFinishUpdateAnimation.
        Hashtable args = iTween.Hash("from", 1f, "to", 0, "time", updateAnimationPeriod, "onupdate", string.Empty, "oncomplete", "OnFinishUpdateAnimation", "oncompletetarget", gameObject);
        iTween.ValueTo(updateWarningMessageGameObject.gameObject, args);

        updateButtonAnimator.SetBool("Updated", false);
        updateButton.interactable = false;

        updateWarningMessage.transform.parent.gameObject.SetActive(false);
        // Hides the failure warning and marks the animation as active, so Update neither re-shows
        // the warning nor switches the button mid-animation.
        updateAnimationActive = true;

        if (LoginUpdateController.instance != null)
        {
            LoginUpdateController.instance.GetServerVersion();
        }
        else
        {
            UnifyDebugger.LogError("CheckValidationUpdate: Login Update Controller is null.");
        }

        // Clearing this lets Update put the button into its Updated state once the new fetch
        // succeeds.
        enableUpdateButton = false;
    }

    public void OpenSupportLink()
    {
        Application.OpenURL("http://support.vendor.example");
    }

    void OnFinishUpdateAnimation()
    {
        // If the fetch has already ended, the button is re-enabled now; otherwise
        // checkUpdateButton hands the job to Update, which finishes it when the state becomes
        // UPDATED or FAILED.
        if (LoginUpdateController.instance != null
            && (LoginUpdateController.instance.state == LoginUpdateController.DownloadState.UPDATED || LoginUpdateController.instance.state == LoginUpdateController.DownloadState.FAILED))
        {
            updateAnimationActive = false;
            updateButton.interactable = true;
        }
        else
        {
            checkUpdateButton = true;
        }
    }

    private bool CheckAndSaveUserKey(bool cancelNegativeAnimation = false)
    {
        // Times the hash lookup only for the log line; the result does not depend on it.
        System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
        timer.Start();
        ValidationHashCheck.AuthenticationResult success = ValidationHashCheck.CrossKeyWithValidationHashes(keyInput.text);
        timer.Stop();
        TimeSpan ts = timer.Elapsed;
        double elapsedSecs = ts.TotalSeconds;
        UnifyDebugger.Log("Total time to check keys: " + elapsedSecs.ToString("F2") + "s");

        if (success == ValidationHashCheck.AuthenticationResult.AUTHENTICATED)
        {
            // Warns of near expiry and holds the message longer. A period of 3 shows "Your key
            // expires in 3 days." with a 2.5 second delay, and 1 says it expires today. Any other
            // value, including 5 or more, proceeds after 1.7 seconds with no text.
            if (ValidationHashCheck.lastKeyValidationPeriod > 1 && ValidationHashCheck.lastKeyValidationPeriod < 5)
            {
                ChangeCheckStatus(true, TextManager.GetText("Your key expires in") + " "
                    + ValidationHashCheck.lastKeyValidationPeriod + " " + TextManager.GetText("days") + ".", true, 1);
                DeployProceedTimer(2.5f);
            }
            else if (ValidationHashCheck.lastKeyValidationPeriod == 1)
            {
                ChangeCheckStatus(true, TextManager.GetText("Your key expires today!"), true, 1);
                DeployProceedTimer(2.5f);
            }
            else
            {
                ChangeCheckStatus(true, string.Empty, true, 1);
                DeployProceedTimer(1.7f);
            }

            // The key is stored before the app opens, so the next Start finds it through
            // CheckKeyRecord and checks it without typing.
            InsertLoginKey(keyInput.text);
            onLoginAuthenticatedEvent.Invoke();
            // Outside the web player a fresh validation fetch starts after success, and Update
            // then watches its state.
            if (!Application.isWebPlayer)
            {
                if (LoginUpdateController.instance != null)
                {
                    LoginUpdateController.instance.GetServerVersion();
                }
                else
                {
                    UnifyDebugger.LogError("CheckAndSaveUserKey: Login Update Controller is null.");
                }
            }
            return true;
        }
        else if (success == ValidationHashCheck.AuthenticationResult.VALID_BUT_NOT_AUTHENTICATED)
        {
            // Outside the web player the result either offers a trial while trial days remain
            // (zero still counts) or shows the special update button so the user can refresh
            // validation data; the message uses two lines of panel height.
            if (!Application.isWebPlayer)
            {
                int trialDaysLeft = ValidationHashCheck.GetTrialDaysLeft();
                if (trialDaysLeft >= 0)
                {
                    trialActive = true;
                    ChangeCheckStatus(true, TextManager.GetText("Key is valid but has not been authenticated.\nUnlock trial to access the app until you validate your key."), false, 2);
                    authenticateText.text = TextManager.GetText("Trial");
                }
                else
                {
                    ChangeCheckStatus(true, TextManager.GetText("Key is valid but has not been authenticated.\nMake sure you are online and try to update your validation system later."), false, 2);
                    updateButton.gameObject.SetActive(true);
                    updateButtonAnimator.SetBool("Updated", false);
                    updateButtonAnimator.SetBool("Special", true);
                    updateButton.interactable = true;
                    enableUpdateButton = true;
                }
            }
            else
            {
                // In the web player no trial or update is offered, so the result is shown as a
                // failure.
                ChangeCheckStatus(false, TextManager.GetText("Key is valid but has not been authenticated. Please contact support for additional information."), true, 1);
            }

            onLoginValidButNotAuthenticatedEvent.Invoke();
        }
        else if (success == ValidationHashCheck.AuthenticationResult.NO_DEVICE_MATCH)
        {
            ChangeCheckStatus(false, TextManager.GetText("Invalid device for given key."), true, 1);
            onLoginNoDeviceMatchEvent.Invoke();
        }
        else if (success == ValidationHashCheck.AuthenticationResult.EXPIRED)
        {
            ChangeCheckStatus(false, TextManager.GetText("Your key has expired. Please contact support for additional information."), true, 1);
            onLoginExpiredEvent.Invoke();
        }
        else if (success == ValidationHashCheck.AuthenticationResult.VALIDATION_FILES_EXPIRED)
        {
            ChangeCheckStatus(false, TextManager.GetText("Offline usage limit reached. Please, make sure you are online before trying to log in again."), true, 1);
            onLoginValidationFilesExpiredEvent.Invoke();
        }
        else if (success == ValidationHashCheck.AuthenticationResult.INVALID)
        {
            ChangeCheckStatus(false, TextManager.GetText("Login failed. Key not recognized."), true, 1);
            onLoginInvalidEvent.Invoke();
        }

        // Every outcome other than AUTHENTICATED reaches this point, which re-enables input and
        // returns false; CheckStoredData relies on that to show the key field again.
        keyInput.interactable = true;
        authenticateButton.interactable = true;

        return false;
    }

    void Start()
    {
        // UI clicks and typing need an EventSystem, so one with standalone and touch input modules
        // is created when the scene has none.
        if (FindObjectOfType<EventSystem>() == null)
        {
            GameObject eventSystem = new GameObject("EventSystem", typeof(EventSystem));
            eventSystem.AddComponent<StandaloneInputModule>();
            eventSystem.AddComponent<TouchInputModule>();
        }

        DateTime currentDateTime = TimeManager.GetUtcTime(true);

        string uniqueId = string.Empty;
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            uniqueId = WinUniqueIdGenerator.GetUniqueId().ToUpper();
        }
        else
        {
            uniqueId = SystemInfo.deviceUniqueIdentifier.Replace("-", string.Empty).ToUpper();
        }

        // Loaded before any check, since the web-player branch of CheckLogTimeoutRoutine waits on
        // versionControllLoaded.
        ValidationHashCheck.LoadVersionControlFile();
        //Check if this is the first time that the application is installed
        //once this test uses file IO we cannot run it in the Webplayer
        if (!Application.isWebPlayer)
        {
            // A false result from CheckInstalation is treated as the first run on this device. It
            // is logged once as an Install analytics event with the editor key, or with MISSING
            // when none was set.
            if (!LoginFileUtil.CheckInstalation(uniqueId))
            {
                AnalyticsParameter analyticsParameter = new AnalyticsParameter();
                analyticsParameter.location = "ON OPENING APPLICATION";
                if (!string.IsNullOrEmpty(ValidationHashCheck.editorKey))
                {
                    analyticsParameter.editorKey = ValidationHashCheck.editorKey;
                }
                else
                {
                    UnifyDebugger.Message("Could not retrieve editor key. It should be inserted in the build time.");
                    analyticsParameter.editorKey = "MISSING";
                }

                string category = AnalyticsEvents.UnifyEventsTag;
                string action = "Install";
                string identifier = uniqueId;
                analyticsParameter.eventDescriptor = "First time oppened at " + Application.productName;

                AnalyticsEvents.OnLogEventEventTrigger(category, action, identifier, -1, analyticsParameter);
            }
        }

        // With login disabled the panel stays invisible and the app opens at once, registering for
        // push with only the device id.
        if (!MasterData.Login)
        {
            loginCanvasGroup.alpha = 0.0f;
            PushEvents.OnPushRegisterEventTrigger(string.Empty, uniqueId);
            ProceedAuthentication();
        }
        else
        {
            if (AppController.instance.splashScreen != null)
            {
                AppController.instance.splashScreen.SetVisibility(false);
            }

            // When a key was stored earlier, the input field is swapped for the authenticating
            // text while CheckLogTimeoutRoutine waits for data and then re-checks that key.
            if (!string.IsNullOrEmpty(CheckKeyRecord()))
            {
                keyInput.transform.parent.gameObject.SetActive(false);
                onChechStoredKeyText.gameObject.SetActive(true);
                keyInput.interactable = false;
            }
            StartCoroutine(CheckLogTimeoutRoutine());
        }
    }

    void Update()
    {
        if (!Application.isWebPlayer)
        {
            if (LoginUpdateController.instance != null)
            {
                bool trueForUpdate = false;
                // On FAILED the warning appears unless the update animation is running, and the
                // fetch is retried. The timer is compared before it grows, so with the 8 second
                // period the first retry comes after slightly more than 8 seconds of frames, and
                // then the timer restarts at 0.
                if (LoginUpdateController.instance.state == LoginUpdateController.DownloadState.FAILED)
                {
                    if (!updateAnimationActive && !updateWarningMessage.transform.parent.gameObject.activeSelf)
                    {
                        updateWarningMessage.transform.parent.gameObject.SetActive(true);
                    }
                    if (retryConnectionTimer > retryConnectionPeriod)
                    {
                        LoginUpdateController.instance.GetServerVersion();
                        retryConnectionTimer = 0;
                    }
                    retryConnectionTimer += Time.deltaTime;
                    trueForUpdate = true;
                }
                else if (LoginUpdateController.instance.state == LoginUpdateController.DownloadState.UPDATED)
                {
                    updateWarningMessage.transform.parent.gameObject.SetActive(false);

                    // The Updated look is applied once, and not while the special update button or
                    // the update animation controls the button.
                    if (!enableUpdateButton && !updateAnimationActive && !updateButtonAnimator.GetBool("Updated"))
                    {
                        updateButton.gameObject.SetActive(true);
                        updateButtonAnimator.SetBool("Updated", true);
                        updateButton.interactable = false;
                    }
                    trueForUpdate = true;
                }

                // Completes the work that OnFinishUpdateAnimation deferred, once the fetch has
                // reached either end state.
                if (checkUpdateButton && updateAnimationActive)
                {
                    if (trueForUpdate)
                    {
                        checkUpdateButton = false;
                        updateButton.interactable = true;
                        updateAnimationActive = false;
                    }
                }
            }
        }
    }

    IEnumerator AuthenticateTimeoutRoutine()
    {
        // Waits at most MasterDownloadTimeout seconds of frame time for the update controller to
        // reach UPDATED or FAILED, and stops waiting at once if there is no controller. It then
        // checks the key either way. In the web player it instead loads the key's group and waits
        // until the files are loaded.
        float timer = MasterData.MasterDownloadTimeout;
        yield return null;
        // The first yield lets the click finish; stopping earlier tweens on this object keeps the
        // fade-in from fighting a fade-out that is still running.
        iTween.Stop(gameObject);
        Hashtable args = iTween.Hash("from", animationCanvasGroup.alpha, "to", 1f, "time", 0.3f, "onupdate", "SetAnimationAlpha");
        iTween.ValueTo(gameObject, args);
        if (!Application.isWebPlayer)
        {
            while (timer >= 0 && LoginUpdateController.instance != null && LoginUpdateController.instance.state != LoginUpdateController.DownloadState.UPDATED
                && LoginUpdateController.instance.state != LoginUpdateController.DownloadState.FAILED)
            {
                timer -= Time.deltaTime;
                yield return null;
            }
        }
        else
        {
            ValidationHashCheck.LoadGroupFromKey(keyInput.text);
            while (!ValidationHashCheck.filesLoaded)
            {
                yield return null;
            }
        }
        yield return null;
        iTween.Stop(gameObject);
        // Runs the check after the wait, then fades the busy indicator back to transparent over
        // 0.3 seconds.
        CheckAndSaveUserKey();
        Hashtable args1 = iTween.Hash("from", animationCanvasGroup.alpha, "to", 0, "time", 0.3f, "onupdate", "SetAnimationAlpha");
        iTween.ValueTo(gameObject, args1);
        yield return null;
    }

    IEnumerator CheckLogTimeoutRoutine()
    {
        float timer = MasterData.MasterDownloadTimeout;
        yield return null;
        iTween.Stop(gameObject);
        Hashtable args = iTween.Hash("from", animationCanvasGroup.alpha, "to", 1f, "time", 0.3f, "onupdate", "SetAnimationAlpha");
        iTween.ValueTo(gameObject, args);
        // The authenticate button stays locked until the stored key has been re-checked at the end
        // of the routine.
        authenticateButton.interactable = false;

        if (!Application.isWebPlayer)
        {
            while (timer >= 0 && LoginUpdateController.instance != null && LoginUpdateController.instance.state != LoginUpdateController.DownloadState.UPDATED
                && LoginUpdateController.instance.state != LoginUpdateController.DownloadState.FAILED)
            {
                timer -= Time.deltaTime;
                yield return null;
            }
        }
        else
        {
            // The web player has no download controller here, so it waits for the version-control
            // file and, if a key is stored, for that key's group files.
            while (!ValidationHashCheck.versionControllLoaded)
            {
                yield return null;
            }
            string keyStored = CheckKeyRecord();
            if (!string.IsNullOrEmpty(keyStored))
            {
                ValidationHashCheck.LoadGroupFromKey(keyStored);
                while (!ValidationHashCheck.filesLoaded)
                {
                    yield return null;
                }
            }
        }

        
        yield return null;
        iTween.Stop(gameObject);
        Hashtable args1 = iTween.Hash("from", animationCanvasGroup.alpha, "to", 0, "time", 0.3f, "onupdate", "SetAnimationAlpha");
        iTween.ValueTo(gameObject, args1);
        authenticateButton.interactable = true;
        // The stored key is re-checked only after the wait, so validation data fetched in the
        // meantime is used.
        CheckStoredData();
        yield return null;
    }

    void SetAnimationAlpha(float newValue)
    {
        animationCanvasGroup.alpha = newValue;
    }

    /// <summary>
    /// Changes the check status.
    /// If it is true, the message is shown with the pass color; if the
    /// new status is false, it shows an error message.
    /// </summary>
    /// <param name="newStatus">New status.</param>
    void ChangeCheckStatus(bool newStatus, string message, bool changeButtonSprite = true, int lines = 1)
    {
        // Stopping tweens on the message element first keeps a new status from mixing with
        // animations left over from an earlier call.
        iTween.Stop(errorMessageLayoutElement.gameObject);

        if (newStatus)
        {
            // A positive status with text shows that text in passColor and raises
            // onLoginSuccessEvent; with empty text the strip turns neutral and collapses.
            errorMessageText.text = message;
            if (!string.IsNullOrEmpty(message))
            {
                errorMessageImage.color = passColor;
                onLoginSuccessEvent.Invoke(message);
            }
            else
            {
                errorMessageImage.color = neutralColor;
            }

            if (changeButtonSprite)
            {
                // The button fades out over 0.4 seconds, SwitchButtonSprite swaps it to the
                // approved look, and a second tween delayed by 0.4 seconds fades it back in.
                Hashtable failArgs = iTween.Hash("from", 1f, "to", 0, "time", 0.4f, "onupdate", "AuthenticateButtonFade", "onupdatetarget", gameObject, "oncomplete", "SwitchButtonSprite", "oncompletetarget", gameObject);
                iTween.ValueTo(errorMessageLayoutElement.gameObject, failArgs);
                Hashtable failRestoreArgs = iTween.Hash("delay", 0.4f, "from", 0, "to", 1f, "time", 0.4f, "onupdate", "AuthenticateButtonFade", "onupdatetarget", gameObject);
                iTween.ValueTo(errorMessageLayoutElement.gameObject, failRestoreArgs);
            }
            // The target height is messagePanelHeight times lines, so the default 90 with two
            // lines grows the panel to 180, and empty text shrinks it to 0; the animation starts
            // from the current height.
            Hashtable failMessageShowArgs = iTween.Hash("from", errorMessageLayoutElement.preferredHeight, "to", string.IsNullOrEmpty(message) ? 0f : messagePanelHeight * lines, "time", 0.6f, "onupdate", "ResizeErrorMessagePanel", "onupdatetarget", gameObject);
            iTween.ValueTo(errorMessageLayoutElement.gameObject, failMessageShowArgs);

            // Any positive call, with or without a message, marks the status as identified.
            status = LoginStatus.IDENTIFIED;
        }
        else
        {
            // A failure always takes errorColor and raises onLoginFailEvent with the message; the
            // button sprite is left as it is.
            errorMessageImage.color = errorColor;
            onLoginFailEvent.Invoke(message);
            errorMessageText.text = message;
            Hashtable successArgs = iTween.Hash("from", errorMessageLayoutElement.preferredHeight, "to", string.IsNullOrEmpty(message) ? 0f : messagePanelHeight * lines, "time", 0.6f, "onupdate", "ResizeErrorMessagePanel", "onupdatetarget", gameObject);
            iTween.ValueTo(errorMessageLayoutElement.gameObject, successArgs);
        }
    }

    void DeployProceedTimer(float waitTime)
    {
        // The tween lives on a separate object, so iTween.Stop calls on this object leave it
        // running. Its 0 to 1 value drives nothing and only times the call to
        // ProceedAuthentication after waitTime seconds, while input stays locked.
        GameObject timerObject = new GameObject("AuthenticationTimer");
        keyInput.interactable = false;
        authenticateButton.interactable = false;
        Hashtable args = iTween.Hash("from", 0, "to", 1f, "time", waitTime, "onupdate", string.Empty, "oncomplete", "ProceedAuthentication", "oncompletetarget", gameObject);
        iTween.ValueTo(timerObject, args);
    }

    /// <summary>
    /// Proceeds the authentication.
    /// </summary>
    void ProceedAuthentication()
    {
        // Sets the static flag read by CheckAuthentication before announcing the login and opening
        // the app's start location.
        authenticated = true;
        SystemEvents.OnLoginSucceeded(this, EventArgs.Empty);
        AppController.instance.OpenApplicationStartLocation();
    }

    void ResizeErrorMessagePanel(float newHeight)
    {
        errorMessageLayoutElement.preferredHeight = newHeight;
    }

    void AuthenticateButtonFade(float alphaValue)
    {
        Color auxColor = authenticateButton.image.color;
        auxColor.a = alphaValue;
        authenticateButton.image.color = auxColor;
    }

    void SwitchButtonSprite()
    {
        // Nothing changes when no animator is assigned.
        if (authenticateButtonAnimator != null)
        {
            authenticateButtonAnimator.SetBool("Approved", true);
            authenticateButton.image.type = Image.Type.Simple;
            authenticateButton.image.preserveAspect = true;
            Text auxText = authenticateButton.GetComponentInChildren<Text>();
            if (auxText != null)
            {
                auxText.gameObject.SetActive(false);
            }
        }
    }

    void CheckStoredData()
    {
        string keyStored = CheckKeyRecord();
        bool foundStored = false;
        // A stored key is loaded masked and then checked. On failure the field comes back visible
        // and editable; on success the authenticating text plays its end animation in passColor.
        if (!string.IsNullOrEmpty(keyStored))
        {
            //first, set the stored key
            keyInput.contentType = InputField.ContentType.Password;
            keyInput.text = keyStored;
            //now check
            if (!CheckAndSaveUserKey(true))
            {
                keyInput.transform.parent.gameObject.SetActive(true);
                keyInput.interactable = true;
                keyInput.contentType = InputField.ContentType.Standard;
                onChechStoredKeyText.gameObject.SetActive(false);
            }
            else
            {
                onChechStoredKeyText.GetComponent<Animator>().SetBool("Ended", true);
                onChechStoredKeyText.color = passColor;
            }
        }
    }

    void InsertLoginKey(string key)
    {
        XmlDocument loginRecord = new XmlDocument();
        string serializedString = PlayerPrefs.GetString(keyUserPreference);
        // An empty or missing preference starts an empty document. Otherwise the hex text is
        // decrypted with the stored key and IV, except in the web player, where the XML is kept as
        // plain text.
        if (!string.IsNullOrEmpty(serializedString))
        {
            if (!Application.isWebPlayer)
            {
                serializedString = LoginEncryption.DecryptStringFromBytes_Aes(LoginEncryption.GetByteArrayFromHexString(PlayerPrefs.GetString(keyUserPreference)),
                    LoginEncryption.GetByteArrayFromHexString(prefKey), LoginEncryption.GetByteArrayFromHexString(prefIV));
            }
            loginRecord.LoadXml(serializedString);
        }

        bool createNew = true;
        XmlNodeList loginsList = loginRecord.GetElementsByTagName(loginDataKey);

        XmlNode loginsElement = null;
        XmlElement keyEntry = null;

        // With no KeysLogin element, a new one becomes the document root. Otherwise the existing
        // Key entries are scanned, and the first one whose text is contained in the trimmed key is
        // reused instead of a new one being added.
        if (loginsList.Count == 0)
        {
            loginsElement = loginRecord.CreateElement(loginDataKey);
            loginRecord.AppendChild(loginsElement);
        }
        else
        {
            loginsElement = loginsList[0];
            XmlNodeList keyList = loginRecord.GetElementsByTagName(singleLoginDataEntry);
            for (int index = 0; index < keyList.Count; index++)
            {
                if (key.Trim().Contains(keyList[index].InnerText))
                {
                    createNew = false;
                    keyEntry = (XmlElement)keyList[index];
                    break;
                }
            }
        }

        // A new entry stores the trimmed key with a FirstEntry time, and every call updates
        // LastEntry. Both are written as day/month/year followed by hours, a literal h, and
        // minutes, taken from TimeManager.
        DateTime currentDateTime = TimeManager.GetUtcTime(true);
        if (createNew)
        {
            keyEntry = loginRecord.CreateElement(singleLoginDataEntry);
            keyEntry.SetAttribute("FirstEntry", currentDateTime.ToString("dd/MM/yyyy HH\\hmm"));
            keyEntry.InnerText = key.Trim();
        }
        keyEntry.SetAttribute("LastEntry", currentDateTime.ToString("dd/MM/yyyy HH\\hmm"));

        // AppendChild moves an existing entry to the end, so the most recently used key is always
        // last, and that is the one CheckKeyRecord returns.
        loginsElement.AppendChild(keyEntry);

        string serializedResult = LoginFileUtil.GetStringFromXmlDocument(loginRecord);
        // Outside the web player the XML is AES-encrypted with the same key and IV and saved as
        // hex.
        if (!Application.isWebPlayer)
        {
            serializedResult = LoginEncryption.GetHexStringFromBytes(LoginEncryption.EncryptStringToBytes_Aes(LoginFileUtil.GetStringFromXmlDocument(loginRecord),
                LoginEncryption.GetByteArrayFromHexString(prefKey), LoginEncryption.GetByteArrayFromHexString(prefIV)));
        }
        PlayerPrefs.SetString(keyUserPreference, serializedResult);
    }

    /// <summary>
    /// Returns the last key stored succesfully. Returns either null or the
    /// last stored key.
    /// </summary>
    /// <returns>The key record.</returns>
    string CheckKeyRecord()
    {
        XmlDocument loginRecord = new XmlDocument();
        string serializedString = PlayerPrefs.GetString(keyUserPreference);
        if (!string.IsNullOrEmpty(serializedString))
        {
            if (!Application.isWebPlayer)
            {
                serializedString = LoginEncryption.DecryptStringFromBytes_Aes(LoginEncryption.GetByteArrayFromHexString(PlayerPrefs.GetString(keyUserPreference)),
                    LoginEncryption.GetByteArrayFromHexString(prefKey), LoginEncryption.GetByteArrayFromHexString(prefIV));
            }
            loginRecord.LoadXml(serializedString);
        }

        // The last Key element is the most recently stored or used key; an empty preference or a
        // record with no entries gives null.
        XmlNodeList loginsKeysList = loginRecord.GetElementsByTagName(singleLoginDataEntry);
        if (loginsKeysList.Count > 0)
        {
            return loginsKeysList[loginsKeysList.Count - 1].InnerText;
        }
        return null;
    }

    IEnumerator keyInputCheckRoutine()
    {
        // Polls every 0.4 seconds and runs at most one check per flag set by KeyInputChanged; the
        // loop ends once a positive status marks the login as identified.
        while (status != LoginStatus.IDENTIFIED)
        {
            if (checkKeyInput)
            {
                checkKeyInput = false;
                CheckAndSaveUserKey();
            }

            yield return new WaitForSeconds(0.4f);
        }
    }
}
