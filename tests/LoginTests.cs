using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Key login, trial and licence, from the start with Login True in Master.xml. The key
/// server always refuses; no key or validation file that passes is made here.</summary>
public class LoginTests : EngineTest
{
    private KeyServer server;
    private readonly List<string> failMessages = new List<string>();
    private int invalidRaised;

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
    public void WrongKeyAndEmptyKeyTypedIntoTheStartsLoginPanelAreRefusedWithTheirMessageAndNothingOpens()
    {
        List<string> exceptions = RecordLog(LogType.Exception);
        LoginController login = StartWaitingForKey();

        // The panel shows (not faded out as without Login) and the key server was asked for its version.
        Assert.Equal(1f, login.loginCanvasGroup.alpha);
        Assert.Contains("GET /version Basic dGVzdA==", server.requests);
        Assert.False(AppController.instance.OpenLocation("DEMO"));

        TypeAndAuthenticate(login, "QWERTYUIO");
        AssertRefused(login, 1);

        TypeAndAuthenticate(login, "");
        AssertRefused(login, 2);

        Assert.Equal(2, invalidRaised);
        Assert.Empty(exceptions);
        Assert.Empty(Start.PageChanges);
        Assert.False(AppController.instance.OpenLocation("DEMO"));
        // Each refused key asks the key server again; it refuses again.
        Assert.True(StepUntil(() => LoginUpdateController.instance.state == LoginUpdateController.DownloadState.FAILED, 10));
        Assert.Equal(0L, LoginUpdateController.instance.GetLastValidationUpdate());
        Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "a37b0444f88b148511aa23771a8d3b2b40f615e77a5830e8dd109d7234563c03")));
    }

    [Fact]
    public void WithKeyDefinitionsAKeyWhoseCheckCharacterDoesNotMatchItsCrc6AndAnEmptyKeyAreRefused()
    {
        List<string> exceptions = RecordLog(LogType.Exception);
        LoginController login = StartWaitingForKey();
        // Key definitions as the version control file gives them: 8 digits and a check character.
        LoadVersionControl("<VersionControl version=\"1\" check=\"7.6.5.4.3.2.1.0\"/>");
        List<string> errors = RecordLog(LogType.Error);

        TypeAndAuthenticate(login, "QWERTYUIO");
        AssertRefused(login, 1);

        TypeAndAuthenticate(login, "");
        AssertRefused(login, 2);

        Assert.DoesNotContain(errors, e => e.Contains("not initialized"));
        Assert.Empty(exceptions);
        Assert.Empty(Start.PageChanges);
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

    /// <summary>Starts the program on the sample book with Login True and the key server on
    /// loopback, and runs until the start's Login panel waits for a key: the refused update is over
    /// and its authenticate button is enabled. Records the panel's fail and invalid events.</summary>
    private LoginController StartWaitingForKey()
    {
        server = new KeyServer();
        string content = CopySampleContent(master => master
            .Replace("<Login>False</Login>", "<Login>True</Login>")
            .Replace("<Config>", "<Config><KeyServer><URL>" + server.Url + "</URL><Auth>Basic dGVzdA==</Auth></KeyServer>"));
        Start.Build(content, Persistent);
        Assert.True(StepUntil(() => UnityEngine.Object.FindObjectOfType<LoginController>() != null, 20));
        LoginController login = UnityEngine.Object.FindObjectOfType<LoginController>();
        Assert.True(MasterData.Login);
        Assert.True(StepUntil(() => LoginUpdateController.instance.state == LoginUpdateController.DownloadState.FAILED
            && login.authenticateButton.interactable, 10));
        Assert.True(login.keyInput.interactable);
        Assert.False(LoginController.CheckAuthentication());
        login.onLoginFailEvent.AddListener(failMessages.Add);
        login.onLoginInvalidEvent.AddListener(() => invalidRaised++);
        return login;
    }

    /// <summary>Clears the key field, types the key a character a frame and clicks Authenticate.</summary>
    private static void TypeAndAuthenticate(LoginController login, string key)
    {
        login.keyInput.text = string.Empty;
        for (int i = 1; i <= key.Length; i++)
        {
            login.keyInput.text = key.Substring(0, i);
            Frames(1);
        }
        Click(login.authenticateButton);
        Assert.False(login.keyInput.interactable);
    }

    /// <summary>The attempt ended refused: its message on the panel in the error colour, the key
    /// field and button enabled again, nobody logged in and no key stored.</summary>
    private void AssertRefused(LoginController login, int attempts)
    {
        Assert.True(StepUntil(() => failMessages.Count == attempts && login.keyInput.interactable, 10));
        Assert.Equal(TextManager.GetText("Login failed. Key not recognized."), failMessages[attempts - 1]);
        Assert.Equal(failMessages[attempts - 1], login.errorMessageText.text);
        Assert.Equal(login.errorColor, login.errorMessageImage.color);
        Assert.True(login.authenticateButton.interactable);
        Assert.False(LoginController.CheckAuthentication());
        Assert.Equal(string.Empty, PlayerPrefs.GetString("accessKeyPreference"));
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

    /// <summary>A key server on loopback that refuses every request (403) and records them.</summary>
    private sealed class KeyServer : LoopbackServer
    {
        public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();

        protected override void Answer(HttpListenerContext context)
        {
            requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["Authorization"]);
            context.Response.StatusCode = 403;
            byte[] body = System.Text.Encoding.UTF8.GetBytes("Forbidden");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
