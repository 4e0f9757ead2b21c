using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// J1 start-up and J2 open a location, on the example start and its sample book.
public class StartTests : EngineTest
{
    [Fact]
    public void StartUpReadsTheBookAndOpensTheStartLocation()
    {
        Start.Build(Start.DefaultContentFolder, Path.Combine(folder, "Persistent"));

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

    [Fact]
    public void OpenLocationTurnsToAnotherPageAndBackAndRefusesAMissingOne()
    {
        Start.Build(Start.DefaultContentFolder, Path.Combine(folder, "Persistent"));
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
}
