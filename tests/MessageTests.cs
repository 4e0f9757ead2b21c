using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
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
        Press(Dialog(), "OK");
        Frames(1);
        Press(Dialog(), "Yes");
        Assert.Equal(new[] { "http://example.org/news" }, Application.LastOpenedURL);
        Frames(1);
        Assert.Empty(Object.FindObjectsOfType<UIAlertDialog>());

        // MESSAGE without a message field: its content is shown at once.
        links.SchemeParser("unify://MESSAGE?content=Hello%20reader");
        Assert.Equal("Hello reader", Dialog().messageText.text);
        Press(Dialog(), "OK");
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
        MasterData.LoadMasterXml("<Master><Config><Settings><AutoLoadSidePage>None</AutoLoadSidePage>"
            + "<FlickOneFinger>None</FlickOneFinger><FlickTwoFinger>None</FlickTwoFinger><SwipeMode>None</SwipeMode>"
            + "<MainNavigationDirection>Horizontal</MainNavigationDirection><NavigationStyle>Nav_2D</NavigationStyle>"
            + "</Settings></Config></Master>");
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

    private static void Press(UIAlertDialog dialog, string label)
    {
        dialog.buttonContainer.GetComponentsInChildren<Button>()
            .Single(b => b.GetComponentInChildren<Text>().text == label).onClick.Invoke();
    }

    private static GameObject AlertDialogPrefab()
    {
        GameObject root = new GameObject("AlertDialog", typeof(RectTransform));
        root.AddComponent<Canvas>();
        UIAlertDialog dialog = root.AddComponent<UIAlertDialog>();
        dialog.titleText = Child(root, "Title").AddComponent<Text>();
        dialog.messageText = Child(root, "Message").AddComponent<Text>();
        GameObject buttons = Child(root, "Buttons");
        dialog.buttonContainer = (RectTransform)buttons.transform;
        GameObject button = Child(buttons, "Button");
        Child(button, "Text").AddComponent<Text>();
        dialog.buttonBase = button.AddComponent<Button>();
        return root;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
