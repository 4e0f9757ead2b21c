using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Start-up and opening a location, on the example start and its sample book.
public class StartTests : EngineTest
{
    [Fact]
    public void StartUpReadsTheBookAndOpensTheStartLocation()
    {
        Start.Build(Start.DefaultContentFolder, Persistent);

        Assert.True(Start.RunUntilOpen(FirstPage, 600));
        Assert.Equal("DEMO", AppController.CurrentApp.data.prefix);
        Assert.Equal("1.0", AppController.instance.appFullVersion);
        Assert.Equal(FirstPage, AppController.instance.aliasMap["first"]);
        Assert.True(AppController.isApplicationFirstRun);
        Assert.Equal(FirstPage, AppController.CurrentLocation);
        TextComponent title = UnityEngine.Object.FindObjectsOfType<TextComponent>().Single(t => t.gameObject.activeInHierarchy);
        Assert.Contains("Page one", title.GetComponentInChildren<TextMesh>(true).text);
    }

    /// <summary>A version with a suffix after a hyphen keeps the suffix; an alias file with a blank
    /// line and a repeated key still lets start-up open the start location.</summary>
    [Fact]
    public void AVersionSuffixIsKeptAndABlankOrRepeatedAliasLineIsPassedOver()
    {
        string content = CopySampleContent(master => master);
        string resources = Path.Combine(content, "Resources");
        File.WriteAllText(Path.Combine(resources, "BuildInfo.txt"), File.ReadAllText(Path.Combine(resources, "BuildInfo.txt")).Replace("Version:1.0", "Version:1.0-rc8"));
        File.WriteAllText(Path.Combine(resources, "Alias.txt"), "home=DEMO/PKG1\n\nfirst=DEMO/PKG1/CH1\nfirst=" + FirstPage + "\n");
        Start.Build(content, Persistent);

        Assert.True(Start.RunUntilOpen(FirstPage, 600));
        Assert.Equal("-rc8", AppController.instance.appVersionFix);
        Assert.Equal(FirstPage, AppController.instance.aliasMap["first"]);
    }

    [Fact]
    public void ANegativeLicenceStatusQuitsAfterItsDialog()
    {
        string content = CopySampleContent(master => master.Replace("<LicenseStatus>0</LicenseStatus>", "<LicenseStatus>-3</LicenseStatus>"));
        Start.Build(content, Path.Combine(folder, "data"));

        Assert.True(Start.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIAlertDialog>() != null, 300));
        UIAlertDialog dialog = UnityEngine.Object.FindObjectOfType<UIAlertDialog>();
        Assert.StartsWith("Error 3:", dialog.messageText.text);
        dialog.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();

        Start.Run(300);
        Assert.True(EngineHost.QuitRequested);
        Assert.DoesNotContain(Start.PageChanges, c => c.StartsWith("OPEN"));
    }

    /// <summary>A positive licence status without a message is a warning that shows nothing; the
    /// optional update's dialog then waits, and its download button opens the download and lets
    /// start-up go on.</summary>
    [Fact]
    public void AWarningLicenceWithoutMessageAndTheOptionalUpdateDownloadLetStartUpGoOn()
    {
        string content = CopySampleContent(master => master
            .Replace("<LicenseStatus>0</LicenseStatus>", "<LicenseStatus>2</LicenseStatus>")
            .Replace("<MinimumVersionRequired>1.0</MinimumVersionRequired>", "<MinimumVersionRequired>2.0</MinimumVersionRequired>"
                + "<ApplicationDownloadURL>http://127.0.0.1/app</ApplicationDownloadURL><ApplicationDownloadMessageTitle>Update</ApplicationDownloadMessageTitle>"
                + "<ApplicationDownloadMessageButtonDownload>Download</ApplicationDownloadMessageButtonDownload>"
                + "<ApplicationDownloadMessageButtonLater>Later</ApplicationDownloadMessageButtonLater>"));
        Start.Build(content, Persistent);

        Assert.True(Start.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIAlertDialog>() != null, 300));
        UIAlertDialog dialog = UnityEngine.Object.FindObjectOfType<UIAlertDialog>();
        Assert.Equal("Update", dialog.titleText.text);
        PressDialogButton(dialog.buttonContainer, "Download");

        Assert.True(Start.RunUntilOpen(FirstPage, 600));
        Assert.Contains("http://127.0.0.1/app", Application.LastOpenedURL);
        Assert.False(EngineHost.QuitRequested);
    }

    [Fact]
    public void OpenLocationTurnsToAnotherPageAndBackAndRefusesAMissingOne()
    {
        Start.Build(Start.DefaultContentFolder, Persistent);
        Assert.True(Start.RunUntilOpen(FirstPage, 600));

        Assert.True(Start.Open(SecondPage, 300));
        Assert.Equal(SecondPage, AppController.CurrentLocation);
        Assert.Contains("CLOSE " + FirstPage, Start.PageChanges);
        // A chapter location opens its default lesson's first page, and the next open goes on from it.
        int since = Start.PageChanges.Count;
        Assert.True(AppController.instance.OpenLocation("DEMO/PKG1/CH1"));
        Assert.True(Start.RunUntilOpen(FirstPage, 300, since));
        Assert.True(Start.Open(SecondPage, 300));
        Assert.True(Start.Open(FirstPage, 300));

        Assert.False(AppController.instance.OpenLocation("DEMO/PKG1/CH9/L1/1"));
        Start.Run(2);
        Assert.Equal(FirstPage, AppController.CurrentLocation);

        // The app's own root: needs CurrentApp, which is looked up once the app XML is parsed.
        Assert.True(AppController.instance.OpenLocation(""));
    }

    /// <summary>On a book of two chapters whose package XML names the SimpleListMenuTemplate: the
    /// package menu replaces the page scene, going up redraws the app level with the default
    /// template, each icon click opens its location once, and a page opens again after the menus.</summary>
    [Fact]
    public void MenusOpenTheirLocationOnceGoingUpRedrawsThemAndAPageOpensAgain()
    {
        string content = CopySampleContent(master => master);
        PageTurnTests.WriteTwoChapterBook(content);
        Start.Build(content, Persistent);
        PageTurnTests.RegisterTwoChapterBundles();
        Assert.True(Start.RunUntilOpen(FirstPage, 600));

        // The package menu, drawn by the template its XML names, in place of the page scene.
        Assert.True(AppController.instance.OpenLocation("DEMO/PKG1"));
        Start.Run(10);
        Assert.Equal(new[] { "DEMO/PKG1/CH1", "DEMO/PKG1/CH2" }, Shown<SimpleListNodeIcon>());

        // Up: the app menu, drawn by the default template, lists the package instead.
        AppController.instance.GoLocationUp();
        Start.Run(10);
        Assert.Equal(new[] { "DEMO/PKG1" }, Shown<DefaultNodeIcon>());
        Assert.Empty(Shown<SimpleListNodeIcon>());

        // Down by the package's icon, then the first chapter's icon: each opens its location once,
        // and the chapter's first page opens again.
        List<string> log = RecordLog();
        Icon<DefaultNodeIcon>("DEMO/PKG1").OnClick();
        Start.Run(10);
        Icon<SimpleListNodeIcon>("DEMO/PKG1/CH1").OnClick();
        Assert.True(Start.RunUntilOpen(FirstPage, 600, Start.PageChanges.Count));
        Assert.Single(log, "Opening location: DEMO/PKG1");
        Assert.Single(log, "Opening location: DEMO/PKG1/CH1");
    }

    /// <summary>A cover bundle that failed to load is asked for again once it is there.</summary>
    [Fact]
    public void ACoverBundleThatFailedToLoadIsLoadedWhenAskedForAgain()
    {
        Start.Build(Start.DefaultContentFolder, Persistent);
        Assert.True(Start.RunUntilOpen(FirstPage, 600));
        List<AssetBundle> loaded = new List<AssetBundle>();

        BundleManager.instance.LoadAssetBundleForCoverImage(7, loaded.Add);
        Start.Run(5);
        Assert.Empty(loaded);
        AssetBundle.Register(AppController.m_sBuiltInBundleBasePath + "ImagesBundle_7.unity3d", new Texture2D(4, 4));
        BundleManager.instance.LoadAssetBundleForCoverImage(7, loaded.Add);
        Start.Run(5);
        Assert.Single(loaded);
    }

    /// <summary>In an indented list that keeps one entry open, opening a child closes its open
    /// sibling and the other top entry and keeps its own parent open.</summary>
    [Fact]
    public void OpeningAListEntryClosesTheOthersButItsParent()
    {
        MaxListMenuIcon top = ListEntry(null, null), first = ListEntry(top, top), second = ListEntry(top, first), other = ListEntry(null, second);
        Assert.True(first.ToggleOpenClose());
        Assert.True(second.ToggleOpenClose());

        Assert.Equal(new[] { true, false, true, false }, new[] { top.isOpened, first.isOpened, second.isOpened, other.isOpened });
    }

    /// <summary>An entry of a MaxListMenuTemplate list, chained after previous as the template
    /// chains them.</summary>
    static MaxListMenuIcon ListEntry(MaxListMenuIcon parent, MaxListMenuIcon previous)
    {
        MaxListMenuIcon entry = new GameObject("Entry").AddComponent<MaxListMenuIcon>();
        entry.parent = parent;
        entry.previous = previous;
        if (previous != null) previous.next = entry;
        entry.isOpened = parent == null;
        return entry;
    }

    /// <summary>The nodes of the menu icons of type T on screen, in order.</summary>
    static string[] Shown<T>() where T : MenuIconBase
    {
        return UnityEngine.Object.FindObjectsOfType<T>().Where(i => i.gameObject.activeInHierarchy && i.representedMenuNode != null)
            .Select(i => i.representedMenuNode.uri[0]).OrderBy(u => u).ToArray();
    }

    /// <summary>The menu icon of type T on screen for this node (its button calls OnClick).</summary>
    static T Icon<T>(string node) where T : MenuIconBase
    {
        return UnityEngine.Object.FindObjectsOfType<T>().Single(i => i.gameObject.activeInHierarchy && i.representedMenuNode != null && i.representedMenuNode.uri[0] == node);
    }
}
