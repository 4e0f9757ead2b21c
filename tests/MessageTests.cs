using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J14: push actions (MessageReceiver) and unify:// links (URLSchemeEventHandler).</summary>
public class MessageTests : EngineTest
{
    [Fact]
    public void UnifyLinksReachTheWebPanelTheDialogAndOpenLocation()
    {
        URLSchemeEventHandler links = Setup();
        Frames(1); // URLSchemeEventHandler.Start: later links count as received while running
        Application.LastOpenedURL.Clear();

        // OPEN_URL with a message: the message dialog, OK, then "open the URL?", Yes -> web panel.
        links.SchemeParser("unify://OPEN_URL?content=http%3A%2F%2Fexample.org%2Fnews&message=New%20issue");
        Assert.Equal("New issue", Dialog().messageText.text);
        PressDialogButton(Dialog().buttonContainer, "OK");
        Frames(1);
        PressDialogButton(Dialog().buttonContainer, "Yes");
        Assert.Equal(new[] { "http://example.org/news" }, Application.LastOpenedURL);
        Frames(1);
        Assert.Empty(Object.FindObjectsOfType<UIAlertDialog>());

        // MESSAGE without a message field: its content is shown at once.
        links.SchemeParser("unify://MESSAGE?content=Hello%20reader");
        Assert.Equal("Hello reader", Dialog().messageText.text);
        PressDialogButton(Dialog().buttonContainer, "OK");
        Frames(1);

        // OPEN_LOCATION forced: AppController.OpenLocation gets the location (its ?args become system registers).
        links.SchemeParser("unify://OPEN_LOCATION?content=DEMO%2FPKG1%3Ffrom%3Dpush&force=true");
        Assert.Equal("push", RegisterManager.LoadSystemRegister("from"));
        Assert.Empty(Object.FindObjectsOfType<UIAlertDialog>());
    }

    /// <summary>A started AppController (its start-up is not run here) with the MessageReceiver
    /// beside it, the link handler, the alert dialog prefab and a parsed Master.xml without login.</summary>
    private static URLSchemeEventHandler Setup()
    {
        LoadMinimalMaster("");
        Resources.Register("DialogWindows/AlertDialog", EngineHost.BuildPrefab(AlertDialogPrefab));
        GameObject app = new GameObject("AppController");
        app.AddComponent<MessageReceiver>();
        AppController controller = app.AddComponent<AppController>();
        controller.enabled = false;
        controller.appControllerStarted = true;
        return new GameObject("URLScheme").AddComponent<URLSchemeEventHandler>();
    }

    private static UIAlertDialog Dialog()
    {
        return Object.FindObjectsOfType<UIAlertDialog>().Single();
    }
}
