using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// J1 start-up and J2 open a location, on the example start and its sample book.
public class StartTests : IDisposable
{
    const string FirstPage = "DEMO/PKG1/CH1/L1/1";
    const string SecondPage = "DEMO/PKG1/CH1/L1/2";
    readonly string persistent = Path.Combine(Path.GetTempPath(), "unify-tests", Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(persistent, true); } catch (IOException) { }
    }

    [Fact]
    public void StartUpReadsTheBookAndOpensTheStartLocation()
    {
        Start.Build(Start.DefaultContentFolder, persistent);

        Assert.True(Start.RunUntilOpen(FirstPage, 600));
        Assert.Equal("DEMO", AppController.CurrentApp.data.prefix);
        Assert.Equal("1.0", AppController.instance.appFullVersion);
        Assert.Equal(FirstPage, AppController.instance.aliasMap["first"]);
        Assert.True(AppController.isApplicationFirstRun);
        Assert.Equal(FirstPage, AppController.CurrentLocation);
        TextComponent title = UnityEngine.Object.FindObjectsOfType<TextComponent>().Single(t => t.gameObject.activeInHierarchy);
        Assert.Contains("Page one", title.GetComponentInChildren<TextMesh>(true).text);
    }

    [Fact]
    public void ANegativeLicenceStatusQuitsAfterItsDialog()
    {
        string content = Path.Combine(persistent, "content");
        CopyFolder(Start.DefaultContentFolder, content);
        string master = Path.Combine(content, "StreamingAssets", "Bundles", "Master.xml");
        File.WriteAllText(master, File.ReadAllText(master).Replace("<LicenseStatus>0</LicenseStatus>", "<LicenseStatus>-3</LicenseStatus>"));
        Start.Build(content, Path.Combine(persistent, "data"));

        Assert.True(Start.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIAlertDialog>() != null, 300));
        UIAlertDialog dialog = UnityEngine.Object.FindObjectOfType<UIAlertDialog>();
        Assert.StartsWith("Error 3:", dialog.messageText.text);
        dialog.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();

        Start.Run(300);
        Assert.True(EngineHost.QuitRequested);
        Assert.DoesNotContain(Start.PageChanges, c => c.StartsWith("OPEN"));
    }

    [Fact]
    public void OpenLocationTurnsToAnotherPageAndBackAndRefusesAMissingOne()
    {
        Start.Build(Start.DefaultContentFolder, persistent);
        Assert.True(Start.RunUntilOpen(FirstPage, 600));

        Assert.True(Start.Open(SecondPage, 300));
        Assert.Equal(SecondPage, AppController.CurrentLocation);
        Assert.Contains("CLOSE " + FirstPage, Start.PageChanges);
        Assert.True(Start.Open(FirstPage, 300));

        Assert.False(AppController.instance.OpenLocation("DEMO/PKG1/CH9/L1/1"));
        Start.Run(2);
        Assert.Equal(FirstPage, AppController.CurrentLocation);

        // The app's own root: needs CurrentApp, which is looked up once the app XML is parsed.
        Assert.True(AppController.instance.OpenLocation(""));
    }

    static void CopyFolder(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }
}
