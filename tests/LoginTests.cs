using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>J4: key login, trial and licence. No key or validation file that passes is made here.</summary>
public class LoginTests : EngineTest
{
    private KeyServer server;
    private Application.LogCallback errorCapture;

    public LoginTests()
    {
        typeof(LoginController).GetField("authenticated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ResetValidationState();
    }

    public override void Dispose()
    {
        if (server != null) server.Dispose();
        Application.logMessageReceived -= errorCapture;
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
        Assert.True(RunUntil(() => LoginUpdateController.instance.state == LoginUpdateController.DownloadState.FAILED && login.authenticateButton.interactable));
        Assert.Contains("GET /version Basic dGVzdA==", server.requests);

        login.keyInput.text = "QWERTYUIO";
        ExecuteEvents.Execute(login.authenticateButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Assert.True(RunUntil(() => failMessage != null));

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
        MasterData.m_sRemoteKeyUrl = server.url;
        LoginUpdateController updater = new GameObject("LoginUpdate").AddComponent<LoginUpdateController>();

        ValidationHashCheck.LoadVersionControlFile();

        Assert.True(RunUntil(() => updater.state == LoginUpdateController.DownloadState.FAILED));
        Assert.Contains("GET /" + refused + " ", server.requests);
        Assert.Equal(0L, updater.GetLastValidationUpdate());
        Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "a37b0444f88b148511aa23771a8d3b2b40f615e77a5830e8dd109d7234563c03")));
    }

    [Fact]
    public void KeyWhoseCheckCharacterDoesNotMatchItsCrc6IsInvalid()
    {
        // Key definitions as the version control file gives them: 8 digits and a check character.
        LoadVersionControl("<VersionControl version=\"1\" check=\"7.6.5.4.3.2.1.0\"/>");
        List<string> errors = CaptureErrors();
        server = new KeyServer(path => null);
        MasterData.m_sRemoteKeyUrl = server.url;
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
        MasterData.LoadMasterXml("<Master version=\"1\"><Config><KeyServer><URL>" + server.url + "</URL><Auth>Basic dGVzdA==</Auth></KeyServer>"
            + "<Settings><Login>True</Login><MasterDownloadTimeout>60</MasterDownloadTimeout><AutoLoadSidePage>None</AutoLoadSidePage>"
            + "<FlickOneFinger>Page</FlickOneFinger><FlickTwoFinger>Chapter</FlickTwoFinger><SwipeMode>OneFinger</SwipeMode>"
            + "<MainNavigationDirection>Vertical</MainNavigationDirection><NavigationStyle>Nav_2D</NavigationStyle>"
            + "<BorderTapMode>None</BorderTapMode><PageChangeMode>Move</PageChangeMode><SplashscreenForeground>Dark</SplashscreenForeground>"
            + "<PoweredByPosition>Bottom</PoweredByPosition><ScreenOrientation>Portrait</ScreenOrientation></Settings></Config>"
            + "<App name=\"Book\" prefix=\"DEMO\" /></Master>");
        Assert.True(MasterData.Login);
        AppController app = new GameObject("AppController").AddComponent<AppController>();
        app.enabled = false;
        app.appControllerStarted = true;
        return app;
    }

    /// <summary>The Login scene: the panel with the references its scene file set, and the updater.</summary>
    private static LoginController BuildLoginScene()
    {
        GameObject root = new GameObject("Login", typeof(RectTransform));
        root.SetActive(false);
        root.AddComponent<LoginUpdateController>();
        LoginController login = root.AddComponent<LoginController>();
        login.loginCanvasGroup = root.AddComponent<CanvasGroup>();
        login.animationCanvasGroup = login.loginCanvasGroup;
        login.requestKeyText = Ui<Text>(root, "RequestKey");
        login.updateText = Ui<Text>(root, "Update");
        login.requestKeyLabelText = Ui<Text>(root, "RequestKeyLabel");
        login.supportLinkText = Ui<Text>(root, "SupportLink");
        login.authenticateText = Ui<Text>(root, "Authenticate");
        login.onChechStoredKeyText = Ui<Text>(root, "Authenticating");
        login.updateWarningMessage = Ui<Text>(Ui<RectTransform>(root, "UpdateWarning").gameObject, "Message");
        login.updateWarningMessageGameObject = login.updateWarningMessage.transform.parent.gameObject;
        login.errorMessageImage = Ui<Image>(root, "ErrorMessage");
        login.errorMessageText = Ui<Text>(login.errorMessageImage.gameObject, "Text");
        login.errorMessageLayoutElement = login.errorMessageImage.gameObject.AddComponent<LayoutElement>();
        login.keyInput = Ui<InputField>(root, "KeyInput");
        login.authenticateButton = Ui<Button>(root, "AuthenticateButton");
        login.authenticateButton.image = login.authenticateButton.gameObject.AddComponent<Image>();
        login.updateButton = Ui<Button>(root, "UpdateButton");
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

    private static T Ui<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>Steps frames (giving loopback requests time to answer) until done holds; at most 10 s.</summary>
    private static bool RunUntil(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(10))
        {
            EngineHost.Step();
            Thread.Sleep(2);
        }
        return done();
    }

    private List<string> CaptureErrors()
    {
        List<string> errors = new List<string>();
        errorCapture = (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
        Application.logMessageReceived += errorCapture;
        return errors;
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
    private sealed class KeyServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string url;
        public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();

        public KeyServer(Func<string, string> answer)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["Authorization"]);
                    string text = answer(context.Request.Url.AbsolutePath);
                    context.Response.StatusCode = text == null ? 403 : 200;
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(text ?? "Forbidden");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
