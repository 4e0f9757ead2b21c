using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J4: key login, trial and licence. No key or validation file that passes is made here.</summary>
public class LoginTests : EngineTest
{
    private KeyServer server;

    public LoginTests()
    {
        ResetValidationState();
    }

    public override void Dispose()
    {
        if (server != null) server.Dispose();
        if (MasterData.isXMLParsed) MasterData.Login = false;
        MasterData.m_sRemoteKeyUrl = null;
        MasterData.m_sKeyServerAuth = null;
        ResetValidationState();
        base.Dispose();
    }

    [Fact]
    public void WrongKeyTypedAndSubmittedIsRefusedWithItsMessageAndOpenLocationStaysGated()
    {
        server = new KeyServer(path => null);
        AppController app = StartedAppWithLogin();
        LoginController login = BuildLoginScene();
        string failMessage = null;
        bool invalidRaised = false;
        login.onLoginFailEvent.AddListener(message => failMessage = message);
        login.onLoginInvalidEvent.AddListener(() => invalidRaised = true);

        Assert.False(app.OpenLocation("DEMO"));
        // The login asks the key server named in Master.xml for its version, which refuses.
        Assert.True(StepUntil(() => LoginUpdateController.instance.state == LoginUpdateController.DownloadState.FAILED && login.authenticateButton.interactable, 10));
        Assert.Contains("GET /version Basic dGVzdA==", server.requests);

        login.keyInput.text = "QWERTYUIO";
        Click(login.authenticateButton);
        Assert.True(StepUntil(() => failMessage != null, 10));

        Assert.Equal(TextManager.GetText("Login failed. Key not recognized."), failMessage);
        Assert.Equal(failMessage, login.errorMessageText.text);
        Assert.True(invalidRaised);
        Assert.True(login.keyInput.interactable);
        Assert.False(LoginController.CheckAuthentication());
        Assert.False(app.OpenLocation("DEMO"));
        Assert.Equal(string.Empty, PlayerPrefs.GetString("accessKeyPreference"));
    }

    [Theory]
    [InlineData("version")]
    [InlineData("files")]
    public void KeyServerRefusingTheVersionOrTheFilesEndsTheUpdateFailedWithNothingWritten(string refused)
    {
        // The server knows a version 7, so a refused file list is reached through CheckValidationVersion.
        server = new KeyServer(path => path == "/version" && refused != "version" ? "7" : null);
        MasterData.m_sRemoteKeyUrl = server.Url;
        LoginUpdateController updater = new GameObject("LoginUpdate").AddComponent<LoginUpdateController>();

        ValidationHashCheck.LoadVersionControlFile();

        Assert.True(StepUntil(() => updater.state == LoginUpdateController.DownloadState.FAILED, 10));
        Assert.Contains("GET /" + refused + " ", server.requests);
        Assert.Equal(0L, updater.GetLastValidationUpdate());
        Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "a37b0444f88b148511aa23771a8d3b2b40f615e77a5830e8dd109d7234563c03")));
    }

    [Fact]
    public void KeyWhoseCheckCharacterDoesNotMatchItsCrc6IsInvalid()
    {
        // Key definitions as the version control file gives them: 8 digits and a check character.
        LoadVersionControl("<VersionControl version=\"1\" check=\"7.6.5.4.3.2.1.0\"/>");
        List<string> errors = RecordLog(LogType.Error);
        server = new KeyServer(path => null);
        MasterData.m_sRemoteKeyUrl = server.Url;
        new GameObject("LoginUpdate").AddComponent<LoginUpdateController>();

        Assert.Equal(ValidationHashCheck.AuthenticationResult.INVALID, ValidationHashCheck.CrossKeyWithValidationHashes("QWERTYUIO"));
        Assert.DoesNotContain(errors, e => e.Contains("not initialized"));
    }

    [Fact]
    public void TrialCannotBeRegisteredOrCountedWithoutTheTrialKey()
    {
        // The trial key and IV are placeholders in this build: the trial must fail without writing anything.
        LoadVersionControl("<VersionControl version=\"1\" check=\"0.1.2.3\" trialPeriod=\"10\" trialLimitDate=\""
            + DateTime.UtcNow.AddDays(30).Ticks + "\"/>");

        Assert.ThrowsAny<FormatException>(() => ValidationHashCheck.RegisterTrial("QWERT"));
        Assert.ThrowsAny<FormatException>(() => ValidationHashCheck.RegisterTimeCounter(TimeSpan.FromMinutes(5).Ticks));

        Assert.Empty(Directory.Exists(Application.persistentDataPath) ? Directory.GetFiles(Application.persistentDataPath, "*.bytes") : new string[0]);
        Assert.Equal(string.Empty, ValidationHashCheck.userToken);
    }

    // ---- helpers ---------------------------------------------------------------------------------

    /// <summary>The first scene's AppController after its Start (its Start itself is J1's), with a
    /// Master.xml that asks for the login and names the key server.</summary>
    private AppController StartedAppWithLogin()
    {
        MasterData.LoadMasterXml("<Master version=\"1\"><Config><KeyServer><URL>" + server.Url + "</URL><Auth>Basic dGVzdA==</Auth></KeyServer>"
            + "<Settings><Login>True</Login><MasterDownloadTimeout>60</MasterDownloadTimeout><AutoLoadSidePage>None</AutoLoadSidePage>"
            + "<FlickOneFinger>Page</FlickOneFinger><FlickTwoFinger>Chapter</FlickTwoFinger><SwipeMode>OneFinger</SwipeMode>"
            + "<MainNavigationDirection>Vertical</MainNavigationDirection><NavigationStyle>Nav_2D</NavigationStyle>"
            + "<BorderTapMode>None</BorderTapMode><PageChangeMode>Move</PageChangeMode><SplashscreenForeground>Dark</SplashscreenForeground>"
            + "<PoweredByPosition>Bottom</PoweredByPosition><ScreenOrientation>Portrait</ScreenOrientation></Settings></Config>"
            + "<App name=\"Book\" prefix=\"DEMO\" /></Master>");
        Assert.True(MasterData.Login);
        return StartedAppController();
    }

    /// <summary>The Login scene: the panel with the references its scene file set, and the updater.</summary>
    private static LoginController BuildLoginScene()
    {
        GameObject root = UiChild(null, "Login");
        root.SetActive(false);
        root.AddComponent<LoginUpdateController>();
        LoginController login = root.AddComponent<LoginController>();
        login.loginCanvasGroup = root.AddComponent<CanvasGroup>();
        login.animationCanvasGroup = login.loginCanvasGroup;
        login.requestKeyText = UiChild<Text>(root.transform, "RequestKey");
        login.updateText = UiChild<Text>(root.transform, "Update");
        login.requestKeyLabelText = UiChild<Text>(root.transform, "RequestKeyLabel");
        login.supportLinkText = UiChild<Text>(root.transform, "SupportLink");
        login.authenticateText = UiChild<Text>(root.transform, "Authenticate");
        login.onChechStoredKeyText = UiChild<Text>(root.transform, "Authenticating");
        login.updateWarningMessage = UiChild<Text>(UiChild<RectTransform>(root.transform, "UpdateWarning"), "Message");
        login.updateWarningMessageGameObject = login.updateWarningMessage.transform.parent.gameObject;
        login.errorMessageImage = UiChild<Image>(root.transform, "ErrorMessage");
        login.errorMessageText = UiChild<Text>(login.errorMessageImage.transform, "Text");
        login.errorMessageLayoutElement = login.errorMessageImage.gameObject.AddComponent<LayoutElement>();
        login.keyInput = UiChild<InputField>(root.transform, "KeyInput");
        login.authenticateButton = UiChild<Button>(root.transform, "AuthenticateButton");
        login.authenticateButton.image = login.authenticateButton.gameObject.AddComponent<Image>();
        login.updateButton = UiChild<Button>(root.transform, "UpdateButton");
        login.updateButtonAnimator = login.updateButton.gameObject.AddComponent<Animator>();
        login.onLoginSuccessEvent = new MessageEvent();
        login.onLoginFailEvent = new MessageEvent();
        login.onLoginAuthenticatedEvent = new UnityEngine.Events.UnityEvent();
        login.onLoginNoDeviceMatchEvent = new UnityEngine.Events.UnityEvent();
        login.onLoginValidButNotAuthenticatedEvent = new UnityEngine.Events.UnityEvent();
        login.onLoginExpiredEvent = new UnityEngine.Events.UnityEvent();
        login.onLoginInvalidEvent = new UnityEngine.Events.UnityEvent();
        login.onLoginValidationFilesExpiredEvent = new UnityEngine.Events.UnityEvent();
        login.authenticateButton.onClick.AddListener(login.Authenticate);
        login.keyInput.onValueChanged.AddListener(text => login.KeyInputChanged());
        root.SetActive(true);
        return login;
    }

    /// <summary>What the decrypted version control file hands to ValidationHashCheck.</summary>
    private static void LoadVersionControl(string xml)
    {
        typeof(ValidationHashCheck).GetMethod("LoadVersionControlFile", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string) }, null)
            .Invoke(null, new object[] { xml });
    }

    private static void ResetValidationState()
    {
        Type type = typeof(ValidationHashCheck);
        BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
        type.GetField("checkDigitOrder", flags).SetValue(null, null);
        type.GetField("_numberOfDigits", flags).SetValue(null, -1);
        type.GetField("trialLimitDate", flags).SetValue(null, -1L);
        type.GetField("trialPeriod", flags).SetValue(null, -1);
        type.GetField("forceUpdatePeriod", flags).SetValue(null, -1);
        type.GetField("fileVersion", flags).SetValue(null, -2);
        type.GetField("_userToken", flags).SetValue(null, string.Empty);
        type.GetField("shouldNotReloadVersionControlFile", flags).SetValue(null, false);
    }

    /// <summary>A key server on loopback: answers 200 with answer(path) when it gives text, else 403.</summary>
    private sealed class KeyServer : LoopbackServer
    {
        private readonly Func<string, string> answer;
        public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();

        public KeyServer(Func<string, string> answer)
        {
            this.answer = answer;
        }

        protected override void Answer(HttpListenerContext context)
        {
            requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["Authorization"]);
            string text = answer(context.Request.Url.AbsolutePath);
            context.Response.StatusCode = text == null ? 403 : 200;
            byte[] body = System.Text.Encoding.UTF8.GetBytes(text ?? "Forbidden");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
