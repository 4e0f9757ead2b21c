using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// DownloadManager with DownloadComponent against a content server on loopback, from the
/// program's start (the sample book with a DownloadPkg line and the server in Master.xml).
/// </summary>
public class DownloadTests : EngineTest
{
    [Fact]
    public void DownloadItemsAreTheSameByContentIdOrVideoHashWhateverTheirCrc()
    {
        // Many ids have a CRC32 above int.MaxValue: the comparer's hash must still be an int.
        HashSet<DownloadItem> items = new HashSet<DownloadItem>(new DownloadItem());
        for (int i = 0; i < 64; i++)
        {
            Assert.True(items.Add(new DownloadItem(DownloadItem.ItemType.Content, "PKG1/L" + i)));
        }
        Assert.False(items.Add(new DownloadItem(DownloadItem.ItemType.Content, "PKG1/L7")));
        Assert.True(items.Add(new DownloadItem(DownloadItem.ItemType.Chapter, "PKG1/L7")));
        Assert.Equal(unchecked((int)0xCBF43926), new DownloadItem().GetHashCode(new DownloadItem(DownloadItem.ItemType.Content, "123456789")));
    }

    private const string Pkg = "PKG2";

    /// <summary>The remote package: chapter CH1 with master page MP and lesson L7 of one page.</summary>
    private const string RemotePackageXml =
        "<Package prefix=\"PKG2\"><PackageHierarchy><Package name=\"Package\" depth=\"2\" data=\"name\" />" +
        "<Chapter name=\"Chapter\" depth=\"3\" data=\"name, id\" /><Content name=\"Content\" depth=\"4\" data=\"name\" /></PackageHierarchy>" +
        "<VirtualParents><VirtualParent>root</VirtualParent></VirtualParents><Data>" +
        "<Package prefix=\"PKG2\" name=\"Extra\" buildmode=\"Download\">" +
        "<Chapter prefix=\"CH1\" name=\"Chapter 1\" id=\"1\" masterpage=\"MP\" masterpagehash=\"a1\">" +
        "<Content prefix=\"L7\" name=\"Lesson 7\" changetimeutc=\"100\"><Page id=\"1\" /></Content>" +
        "</Chapter></Package></Data></Package>";

    private readonly ContentServer server = new ContentServer();

    public override void Dispose()
    {
        server.Dispose();
        MasterData.m_sRemoteUrl = null;
        Application.SetPlatform(RuntimePlatform.WindowsPlayer);
        base.Dispose();
    }

    [Fact]
    public void PressingTheDownloadComponentFetchesThePackageIntoPersistentData()
    {
        DownloadManager manager = StartApp();
        DownloadComponent download = DownloadButton();
        List<string> events = Listen(download);
        Assert.True(manager.DownloadedRemoteMaster);
        Assert.Equal(DownloadManager.PackageDownloadState.NotReady, manager.GetPackageDownloadState(Pkg));
        Assert.True(manager.PackageHasUpdates(Pkg));

        download.DoTouch();
        Assert.True(StepUntil(() => !manager.IsDownloadingSomething(), 10));

        Assert.Equal(new byte[] { 0x4D }, File.ReadAllBytes(Saved("PKG2/MP_p1.unity3d")));
        Assert.Equal(new byte[] { 0x4C }, File.ReadAllBytes(Saved("PKG2/L7_p1.unity3d")));
        Assert.Contains("changetimeutc=\"100\"", File.ReadAllText(Saved("PKG2.xml")));
        Assert.Equal(DownloadManager.PackageDownloadState.Ready, manager.GetPackageDownloadState(Pkg));
        Assert.False(manager.PackageHasUpdates(Pkg));
        Assert.False(manager.IsPackagePPBlocked(Pkg));
        Assert.NotNull(HierarchyManager.instance.nodeTree.GetNodeByURI("DEMO/PKG2/CH1/L7"));
        Assert.Equal(new[] { "Download Queued", "Download Started", "Download Finished" }, events.FindAll(e => e != DownloadComponent.evProgressChanged));
    }

    [Fact]
    public void APausedDownloadResumesWhereItStoppedAndErasingRemovesItsFiles()
    {
        DownloadManager manager = StartApp();
        DownloadComponent download = DownloadButton();
        List<string> events = Listen(download);

        server.Hold("/PKG2/MP_p1.unity3d");
        download.DoTouch();
        download.DoTouch(); // while the master page is on its way: pause
        server.Release();
        Assert.True(StepUntil(() => !manager.IsDownloadingSomething(), 10));
        Assert.Equal(DownloadManager.PackageDownloadState.Paused, manager.GetPackageDownloadState(Pkg));
        Assert.True(File.Exists(Saved("PKG2/MP_p1.unity3d")));
        Assert.False(File.Exists(Saved("PKG2/L7_p1.unity3d")));
        Assert.True(manager.IsPackagePPBlocked(Pkg));
        Assert.Contains(DownloadComponent.evDownloadPaused, events);

        download.DoTouch();
        Assert.True(StepUntil(() => !manager.IsDownloadingSomething(), 10));
        Assert.Equal(DownloadManager.PackageDownloadState.Ready, manager.GetPackageDownloadState(Pkg));
        Assert.True(File.Exists(Saved("PKG2/L7_p1.unity3d")));
        Assert.Single(server.Asked, "/PKG2/MP_p1.unity3d");

        download.ErasePackage();
        Assert.False(Directory.Exists(Saved("PKG2")));
        Assert.Equal(DownloadManager.PackageDownloadState.NotReady, manager.GetPackageDownloadState(Pkg));
        Assert.True(manager.IsPackagePPBlocked(Pkg));
        Assert.Contains(DownloadComponent.evPackageErased, events);
        Assert.True(StepUntil(() => manager.PackageHasUpdates(Pkg), 10));
    }

    [Fact]
    public void AFileTheServerDoesNotHaveFailsTheDownloadAfterItsRetries()
    {
        DownloadManager manager = StartApp();
        server.Files.TryRemove("/PKG2/L7_p1.unity3d", out _);
        DownloadComponent download = DownloadButton();
        List<string> events = Listen(download);

        download.DoTouch();
        Assert.True(StepUntil(() => !manager.IsDownloadingSomething(), 10));

        Assert.Equal(DownloadManager.MaxNumRetry + 1, new List<string>(server.Asked).FindAll(p => p == "/PKG2/L7_p1.unity3d").Count);
        Assert.False(File.Exists(Saved("PKG2/L7_p1.unity3d")));
        Assert.DoesNotContain("L7", File.ReadAllText(Saved("PKG2.xml")));
        Assert.Equal(DownloadManager.PackageDownloadState.NotReady, manager.GetPackageDownloadState(Pkg));
        Assert.True(manager.PackageDownloadFailed(Pkg));
        Assert.True(manager.IsPackagePPBlocked(Pkg));
        Assert.Equal(new[] { "Download Queued", "Download Started", "Download Failed" }, events.FindAll(e => e != DownloadComponent.evProgressChanged));
    }

    [Fact]
    public void ADownloadTappedBeforeThePackageCouldBeComparedFailsAndALaterTapRetriesIt()
    {
        DownloadManager manager = StartApp(packageXmlOnServer: false);
        DownloadComponent download = DownloadButton();
        List<string> events = Listen(download);

        download.DoTouch();
        Assert.True(StepUntil(() => !manager.IsDownloadingSomething(), 10));
        Assert.Contains(DownloadComponent.evDownloadFailed, events);
        Assert.Equal(DownloadManager.PackageDownloadState.NotReady, manager.GetPackageDownloadState(Pkg));
        Assert.True(manager.PackageDownloadFailed(Pkg));

        server.Files["/PKG2.xml"] = Encoding.UTF8.GetBytes(RemotePackageXml);
        download.DoTouch();
        Assert.True(StepUntil(() => manager.GetPackageDownloadState(Pkg) == DownloadManager.PackageDownloadState.Ready, 10));
        Assert.True(File.Exists(Saved("PKG2/L7_p1.unity3d")));
    }

    /// <summary>The package menu, drawn by the list template the app names for its package level,
    /// offers a download only for the package that needs one, not for the one on the machine.</summary>
    [Fact]
    public void TheListMenuShowsTheDownloadButtonOnlyForThePackageToDownload()
    {
        StartApp();

        Assert.True(AppController.instance.OpenLocation("DEMO"));
        Assert.True(StepUntil(() => Object.FindObjectsOfType<SimpleListNodeIcon>().Length == 2, 10));

        SimpleListNodeIcon[] icons = Object.FindObjectsOfType<SimpleListNodeIcon>();
        CanvasGroup onMachine = System.Array.Find(icons, i => i.representedMenuNode != null).downloadButtonCanvasGroup;
        CanvasGroup toDownload = System.Array.Find(icons, i => i.downloadComponent.packagePrefix == Pkg).downloadButtonCanvasGroup;
        Assert.Equal((0f, false, false), (onMachine.alpha, onMachine.interactable, onMachine.blocksRaycasts));
        Assert.Equal((1f, true, true), (toDownload.alpha, toDownload.interactable, toDownload.blocksRaycasts));
    }

    /// <summary>On a phone the downloaded remote master is kept in persistent data; the next start
    /// takes the built-in one instead only when its whole version number is higher.</summary>
    [Theory]
    [InlineData("1.2", "1.9", false)]
    [InlineData("1.9", "2.0", true)]
    public void TheBuiltInMasterReplacesADownloadedOneOnlyWithAHigherWholeVersion(string downloaded, string builtIn, bool builtInWins)
    {
        Application.SetPlatform(RuntimePlatform.Android);
        string bundles = Path.Combine(folder, "Bundles") + "/";
        Directory.CreateDirectory(bundles);
        File.WriteAllText(bundles + "Master.xml", "<Master version=\"" + builtIn + "\" />");
        File.WriteAllText(Saved("Master.xml"), "<Master version=\"" + downloaded + "\" />");
        AppController.m_sBundleBasePath = bundles;
        DownloadManager manager = new GameObject("Loader").AddComponent<DownloadManager>();
        manager.enabled = false;

        manager.StartCoroutine(manager.RetrieveMasterXMLContent());
        Frames(2);

        Assert.Contains("version=\"" + (builtInWins ? builtIn : downloaded) + "\"", manager.MasterXmlContents);
        Assert.Equal(!builtInWins, File.Exists(Saved("Master.xml")));
    }

    /// <summary>The menu icon sets the meter to the component's progress times 100 every frame;
    /// a jump of more than 30 points is animated from the value shown to the new one.</summary>
    [Fact]
    public void TheDownloadMeterAnimatesLargeJumpsFromTheShownValue()
    {
        GameObject go = new GameObject("DownloadMeter");
        DownloadMeter meter = go.AddComponent<DownloadMeter>();
        meter.percentageText = go.AddComponent<UnityEngine.UI.Text>();
        List<float> shown = new List<float>();

        meter.percentage = 40f;
        for (int i = 0; i < 120; i++) { Frames(1); shown.Add(float.Parse(meter.percentageText.text)); }
        meter.percentage = 90f;
        for (int i = 0; i < 120; i++) { Frames(1); shown.Add(float.Parse(meter.percentageText.text)); }

        Assert.Equal(40f, shown[119]);
        Assert.Equal(90f, shown[239]);
        Assert.All(shown.GetRange(120, 120), value => Assert.InRange(value, 40f, 90f));
    }

    // ---- helpers ----------------------------------------------------------------------------

    private static string Saved(string file)
    {
        return Path.Combine(Application.persistentDataPath, file);
    }

    /// <summary>
    /// Starts the sample book with PKG2 as a download package and the loopback server as the
    /// remote URL (the server holds Master.xml, PKG2.xml and the package's two bundles) and the
    /// SimpleListMenuTemplate named in DEMO.xml for the package level, and
    /// steps until the start page is open and the DownloadManager has compared the package xmls
    /// (or, without the package xml on the server, has prepared the package with no comparison).
    /// </summary>
    private DownloadManager StartApp(bool packageXmlOnServer = true)
    {
        string content = CopySampleContent(master => master
            .Replace("<Settings>", "<Server><URL>" + server.Url + "</URL><Auth></Auth></Server><Settings>")
            .Replace("</Settings>", "<DownloadTimeout>5</DownloadTimeout><MaxTimeBeforeDownloadAbort>15</MaxTimeBeforeDownloadAbort></Settings>"));
        File.AppendAllText(Path.Combine(content, "Resources", "BuildInfo.txt"), "\nDownloadPkg:" + Pkg + "\n");
        string app = Path.Combine(content, "StreamingAssets", "Bundles", "DEMO.xml");
        File.WriteAllText(app, File.ReadAllText(app).Replace("</AppHierarchy>", "<Package name=\"Package\" menuTemplate=\"SimpleListMenuTemplate\" /></AppHierarchy>"));
        server.Files["/Master.xml"] = File.ReadAllBytes(MasterXmlPath(content));
        if (packageXmlOnServer) server.Files["/PKG2.xml"] = Encoding.UTF8.GetBytes(RemotePackageXml);
        server.Files["/PKG2/MP_p1.unity3d"] = new byte[] { 0x4D };
        server.Files["/PKG2/L7_p1.unity3d"] = new byte[] { 0x4C };

        // The first request of the process is slow (connection set-up); the master request must
        // not spend its 2 s of frame time on it.
        WWW warmUp = new WWW(server.Url + "ping");
        SpinWait.SpinUntil(() => warmUp.isDone, 10000);

        global::Start.Build(content, Persistent);
        Assert.True(StepUntil(() => global::Start.PageChanges.Contains("OPEN DEMO/PKG1/CH1/L1/1")
            && (packageXmlOnServer ? AppController.instance.downloadManager.PackageHasUpdates(Pkg)
                : !AppController.instance.downloadManager.PackageDownloadFailed(Pkg)), 10));
        return AppController.instance.downloadManager;
    }

    /// <summary>A DownloadComponent for PKG2 on the open page (images, collider, button).</summary>
    private static DownloadComponent DownloadButton()
    {
        GameObject go = Inactive("Download");
        go.transform.SetParent(AppController.CurrentPage.PageTransform, false);
        go.AddComponent<BoxCollider>();
        go.AddComponent<SolnonexButtonBase>();
        DownloadComponent download = go.AddComponent<DownloadComponent>();
        download.mainImage = Image(go, "Image");
        download.spinnerImage = Image(go, "Spinner");
        download.packagePrefix = Pkg;
        go.SetActive(true);
        Frames(1);
        return download;
    }

    private static Image3D Image(GameObject parent, string name)
    {
        GameObject go = Child(parent.transform, name);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<Image3D>();
    }

    /// <summary>Records all the component's events by name, subscribed as the menu icons do.</summary>
    private static List<string> Listen(DownloadComponent download)
    {
        return RecordEvents(download, new List<string>(download.eventsList.Keys).ToArray());
    }

    /// <summary>A loopback HTTP server answering GETs from Files (404 otherwise) and recording the
    /// paths asked; the answer for a held path waits until Release.</summary>
    private sealed class ContentServer : LoopbackServer
    {
        private readonly ManualResetEventSlim released = new ManualResetEventSlim(true);
        private volatile string held;

        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        public readonly ConcurrentQueue<string> Asked = new ConcurrentQueue<string>();

        public void Hold(string path)
        {
            held = path;
            released.Reset();
        }

        public void Release()
        {
            released.Set();
        }

        protected override void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            Asked.Enqueue(path);
            if (path == held) released.Wait(10000);
            byte[] data;
            if (Files.TryGetValue(path, out data))
                context.Response.OutputStream.Write(data, 0, data.Length);
            else
                context.Response.StatusCode = 404;
            context.Response.Close();
        }

        public override void Dispose()
        {
            released.Set();
            base.Dispose();
        }
    }
}
