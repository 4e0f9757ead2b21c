using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Push actions (MessageReceiver) and unify:// links (URLSchemeEventHandler), with
/// the handlers the start's Loader scene holds, in the running program.</summary>
public class MessageTests : EngineTest
{
    [Fact]
    public void UnifyLinksReachTheWebPanelTheDialogAndOpenLocation()
    {
        OpenPage();
        URLSchemeEventHandler links = Object.FindObjectOfType<URLSchemeEventHandler>();
        Application.LastOpenedURL.Clear();

        // OPEN_URL with a message: the message dialog, OK, then "open the URL?", Yes -> web panel.
        links.SchemeParser("unify://OPEN_URL?content=http%3A%2F%2Fexample.org%2Fnews&message=New%20issue");
        Assert.Equal("New issue", Dialog().messageText.text);
        PressDialogButton(Dialog().buttonContainer, TextManager.GetText("OK"));
        Frames(1);
        PressDialogButton(Dialog().buttonContainer, TextManager.GetText("Yes"));
        Assert.Equal(new[] { "http://example.org/news" }, Application.LastOpenedURL);
        Frames(1);
        Assert.Empty(Object.FindObjectsOfType<UIAlertDialog>());

        // MESSAGE without a message field: its content is shown at once.
        links.SchemeParser("unify://MESSAGE?content=Hello%20reader");
        Assert.Equal("Hello reader", Dialog().messageText.text);
        PressDialogButton(Dialog().buttonContainer, TextManager.GetText("OK"));
        Frames(1);

        // OPEN_LOCATION forced: the page opens (its ?args become system registers).
        int since = global::Start.PageChanges.Count;
        links.SchemeParser("unify://OPEN_LOCATION?content=DEMO%2FPKG1%2FCH1%2FL1%2F2%3Ffrom%3Dpush&force=true");
        Assert.True(global::Start.RunUntilOpen(SecondPage, 600, since));
        Assert.Equal("push", RegisterManager.LoadSystemRegister("from"));
        Assert.Empty(Object.FindObjectsOfType<UIAlertDialog>());
    }

    private static UIAlertDialog Dialog()
    {
        return Object.FindObjectsOfType<UIAlertDialog>().Single();
    }
}
