/*
 * The constructor supplies one fake camera device, clears the opened URLs, starts recording logged
 * exceptions and opens a page; Dispose removes the device again. Codes come from QRGenerator,
 * either directly or through QRCodeDeployer. OnWhiteSheet centres them on a white frame, which
 * goes into the camera texture or into a CodeScanner's Texture2D source. StepFramesUntil then
 * advances time in 0.05 s steps until the reader reacts or a step limit is reached. Every test
 * that reads codes ends by asserting that no exception was logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// QR codes made by QRCodeDeployer/QRGenerator and read by QRCodeReaderComponent/CodeScanner
/// on the page the start opened.
/// </summary>
public class QRCodeTests : EngineTest
{
    const string Link = "https://example.org/lesson?id=8";

    private readonly List<string> exceptions;

    public QRCodeTests()
    {
        // At least one device must exist for DeviceCameraService to reach RUNNING.
        WebCamTexture.devices = new[] { new WebCamDevice("Test camera") };
        Application.LastOpenedURL.Clear();
        exceptions = RecordLog(LogType.Exception);
        OpenPage();
    }

    public override void Dispose()
    {
        base.Dispose();
        WebCamTexture.devices = new WebCamDevice[0];
    }

    [Fact]
    public void DeployedQRCodeSeenByTheCameraRaisesTheReadEventAndOpensItsLink()
    {
        // The deployer writes the image and the HTML page from the editor template.
        string editor = Path.Combine(Application.dataPath, "Unify", "Editor");
        Directory.CreateDirectory(editor);
        // The template's Image Model block and its %%path%% and %%description%% placeholders are
        // filled for each code; the assertion below expects identifier plus ".png" and the
        // description.
        File.WriteAllText(Path.Combine(editor, "QRCodeTemplate.html"),
            "<html><!--Image Model--><img src=\"%%path%%\"><p>%%description%%</p><!--/Image Model--></html>");
        string output = Path.Combine(folder, "Deploy");
        QRCodeImageData code = new QRCodeImageData { identifier = "lesson7", URL = Link, description = "Lesson 7", size = QRCodeImageSizes.SIZE_256 };
        QRCodeDeployer.DeployQRCodes(new[] { code }, output);

        string html = File.ReadAllText(Path.Combine(output, QRCodeDeployer.QRCodeFolderName, "Descrição.html"));
        Assert.Contains("<img src=\"lesson7.png\"><p>Lesson 7</p>", html);
        Texture2D printed = new Texture2D(2, 2);
        // LoadImage returning true shows that the deployed file decodes as an image.
        Assert.True(printed.LoadImage(File.ReadAllBytes(Path.Combine(output, QRCodeDeployer.QRCodeFolderName, "lesson7.png"))));

        // A reader on the page, opening links (URL target), run on start.
        QRCodeReaderComponent reader = PlaceReader(QRCodeStringTarget.URL);
        int reads = 0;
        reader.onReadQRCodeEvent += (s, e) => reads++;

        // 300 steps of 0.05 s allow the camera 15 s of game time to start.
        Assert.True(StepFramesUntil(() => DeviceCameraService.status == CameraServiceStatus.RUNNING, 300));
        // The camera sees the printed code on a white sheet.
        DeviceCameraService.camTexture.SetFrame(OnWhiteSheet(printed, 400), 400, 400);
        Assert.True(StepFramesUntil(() => reads > 0, 600));

        Assert.Equal(Link, reader.codeScanner.lastResult);
        Assert.Equal(new[] { Link }, Application.LastOpenedURL);
        // With the URL target the link is opened once, and the camera service has stopped after
        // the read.
        Assert.Equal(CameraServiceStatus.STOPPED, DeviceCameraService.status);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void GeneratedImageIsScaledNumberedAndMadeTransparentWhereAsked()
    {
        QRGenerator generator = new QRGenerator();
        string output = Path.Combine(folder, "Out");
        Assert.Equal("code.png", generator.GenerateQRCode("hello", QRCodeImageSizes.SIZE_512, "code", output, ImageTransparencyPattern.BACKGROUND));
        // The same name in the same folder does not overwrite code.png; the second image is
        // written as code2.png.
        Assert.Equal("code2.png", generator.GenerateQRCode("hello", QRCodeImageSizes.SIZE_256, "code", output));

        Texture2D image = new Texture2D(2, 2);
        image.LoadImage(File.ReadAllBytes(Path.Combine(output, QRCodeDeployer.QRCodeFolderName, "code.png")));
        Assert.Equal(512, image.width);
        Color32[] pixels = image.GetPixels32();
        // Each generated pixel becomes a 2x2 block: white background transparent, dark modules opaque.
        Color32[] source = generator.QRImage.GetPixels32();
        // The loop samples every 17th row and every 13th column instead of every pixel.
        for (int y = 0; y < 256; y += 17)
            for (int x = 0; x < 256; x += 13)
            {
                // Source pixel (x, y) maps to the 2x2 block starting at (2x, 2y); for x=13, y=17
                // the sampled target is column 27, row 35.
                Color32 s = source[y * 256 + x], t = pixels[(2 * y + 1) * 512 + 2 * x + 1];
                Assert.Equal(s.r, t.r);
                // Only the white background becomes transparent (alpha 0); dark modules keep alpha
                // 255.
                Assert.Equal(s.r == 255 ? 0 : 255, t.a);
            }
    }

    [Fact]
    public void ABookCodeReadInPageModeOpensTheLocationItCarries()
    {
        MasterData.QRCodeURL = "qr.example.org/demo";
        QRGenerator generator = new QRGenerator();
        generator.GenerateQRCode("https://qr.example.org/demo?URL=DEMO/PKG1/CH1/L1/2", QRCodeImageSizes.SIZE_256, "page2", Path.Combine(folder, "Out"));
        PlaceReader(QRCodeStringTarget.PAGE);

        Assert.True(StepFramesUntil(() => DeviceCameraService.status == CameraServiceStatus.RUNNING, 300));
        // Page changes are counted before the frame is fed, so RunUntilOpen only looks at changes
        // after the read.
        int since = Start.PageChanges.Count;
        DeviceCameraService.camTexture.SetFrame(OnWhiteSheet(generator.QRImage, 400), 400, 400);
        Assert.True(Start.RunUntilOpen(SecondPage, 600, since));
        Assert.Empty(exceptions);
    }

    [Fact]
    public void AReaderPageLeftBeforeItsCameraStartsIsForgotten()
    {
        // A book that keeps only the open page loaded: leaving a page unloads it.
        OpenPage(content: CopySampleContent(master => master.Replace("<PageCacheSize>3<", "<PageCacheSize>1<")));
        QRCodeReaderComponent reader = PlaceReader(QRCodeStringTarget.URL);
        Frames(10);
        Assert.Equal(CameraServiceStatus.INITIALIZING, DeviceCameraService.status);

        // Left before the camera's 1.5 s start delay is over.
        Assert.True(Start.Open(SecondPage, 600));
        // A destroyed component compares equal to null through Unity's overloaded equality, so
        // this shows the page unload destroyed the reader.
        Assert.True(reader == null);
        // These frames run well past the camera's start delay; no exception shows the pending
        // start left the destroyed reader alone.
        Frames(120);
        Assert.Empty(exceptions);
    }

    [Theory]
    [InlineData("unify://book?URL=DEMO/PKG1/CH1/L1/2", true)]
    [InlineData("https://elsewhere.org/", false)]
    public void ScannerReadsATextureAndKeepsOnlyCodesHoldingItsCheckString(string text, bool raised)
    {
        QRGenerator generator = new QRGenerator();
        generator.GenerateQRCode(text, QRCodeImageSizes.SIZE_256, "code", Path.Combine(folder, "Out"));
        GameObject go = OnPage("Scanner");
        go.SetActive(true);
        CodeScanner scanner = go.AddComponent<CodeScanner>();
        scanner.animator = go.AddComponent<Animator>();
        scanner.imageSource = ImageSource.TEXTURE2D;
        scanner.texture2DSource = new Texture2D(400, 400);
        // The 400x400 texture gets the 256-pixel code centred on white, as the camera frame does.
        scanner.texture2DSource.SetPixels32(OnWhiteSheet(generator.QRImage, 400));
        scanner.SetStringCheck("unify://book");
        int reads = 0;
        scanner.QRCodeReadEvent += (s, e) => reads++;
        // Initialize starts reading texture2DSource.
        scanner.Initialize();

        // The result is not asserted, because when no event is raised all 300 steps run.
        StepFramesUntil(() => reads > 0, 300);
        // Both codes are decoded and stored in lastResult; the check string only decides whether
        // QRCodeReadEvent is raised.
        Assert.Equal(text, scanner.lastResult);
        Assert.Equal(raised ? 1 : 0, reads);
        Assert.Empty(exceptions);
    }

    /// <summary>A reader on the open page: the reader's Canvas (run on start) with the camera
    /// view (DeviceCameraService on a RawImage) and the CodeScanner with its animator.</summary>
    static QRCodeReaderComponent PlaceReader(QRCodeStringTarget target)
    {
        GameObject content = OnPage("Content");
        GameObject root = UiChild(content.transform, "QRCodeReader");
        root.AddComponent<Canvas>();
        DeviceCameraService camera = CameraWindow(root.transform);
        GameObject scannerObject = UiChild(root.transform, "Scanner");
        CodeScanner scanner = scannerObject.AddComponent<CodeScanner>();
        scanner.animator = scannerObject.AddComponent<Animator>();
        scanner.imageSource = ImageSource.CAMERA;
        QRCodeReaderComponent reader = root.AddComponent<QRCodeReaderComponent>();
        reader.stringTarget = target;
        reader.deviceCameraService = camera;
        reader.codeScanner = scanner;
        reader.cameraWindow = (RectTransform)camera.transform;
        reader.frameMarkerPanel = UiChild<RectTransform>(root.transform, "FrameMarker");
        // The content is activated last, so the reader starts with every reference already
        // assigned.
        content.SetActive(true);
        return reader;
    }

    /// <summary>The image centred on a white size x size frame (bottom-up rows).</summary>
    static Color32[] OnWhiteSheet(Texture2D image, int size)
    {
        Color32[] frame = new Color32[size * size];
        for (int i = 0; i < frame.Length; i++) frame[i] = new Color32(255, 255, 255, 255);
        Color32[] pixels = image.GetPixels32();
        // The image must be no larger than size, or the offset goes negative; for 256 on 400 it is
        // 72.
        int offset = (size - image.width) / 2;
        for (int y = 0; y < image.height; y++)
            Array.Copy(pixels, y * image.width, frame, (y + offset) * size + offset, image.width);
        return frame;
    }

    /// <summary>Steps frames of 0.05 s until done holds or maxFrames have run; returns done().</summary>
    static bool StepFramesUntil(Func<bool> done, int maxFrames)
    {
        // done is checked before each step, so nothing is stepped when it already holds.
        for (int i = 0; i < maxFrames && !done(); i++) EngineHost.Step(0.05f);
        return done();
    }
}
