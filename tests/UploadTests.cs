using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// J13: UploadComponent -> UploadManager -> FileUploader -> BestHTTP -> a loopback endpoint.
/// </summary>
public class UploadTests : EngineTest
{
    private readonly UploadServer server = new UploadServer();

    public override void Dispose()
    {
        server.Dispose();
        base.Dispose();
    }

    [Fact]
    public void PressingDirectUploadSendsTheChosenFileAndFinishesWithTheServerToken()
    {
        LoadMaster(server.Url + "upload", "lesson-bucket");
        server.Body = "{\"status\":0,\"response\":\"OK\",\"token\":\"tok-42\"}";
        File.WriteAllBytes(Path.Combine(folder, "photo.jpg"), new byte[] { 1, 2, 3, 4, 5 });
        Resources.Register("DialogWindows/FileDialog", EngineHost.BuildPrefab(BuildFileDialog));
        UploadComponent upload = UploadButton(UploadComponent.TransferProtocol.DIRECT);
        List<string> succeeded = new List<string>();
        upload.onSuccessEvent.AddListener((token, name) => succeeded.Add(token + " " + name));

        Tap(ScreenCentre); // the button is in the middle of the screen
        FileDialog dialog = UnityEngine.Object.FindObjectOfType<FileDialog>();
        Assert.Equal((int)UploadComponent.States.UPLOADING, upload.currentState);
        Assert.NotNull(dialog);
        // The user goes to the folder and double-clicks the file.
        dialog.pathInput.text = folder;
        dialog.InputPath(dialog.pathInput);
        Button file = Array.Find(dialog.folderContent.GetComponentsInChildren<Button>(), b => b.GetComponentInChildren<Text>().text == "photo.jpg");
        dialog.FileButtonClick(file);
        dialog.FileButtonClick(file);
        Assert.True(StepUntil(() => upload.currentState != (int)UploadComponent.States.UPLOADING, 10));

        UploadServer.Request request = Assert.Single(server.Requests);
        Assert.Equal("POST /upload", request.Method + " " + request.Path);
        Assert.StartsWith("multipart/form-data", request.ContentType);
        Assert.Equal("1", request.Fields["uploadType"]);
        Assert.Equal("homework", request.Fields["filename"]);
        Assert.Equal("lesson-bucket", request.Fields["bucket"]);
        Assert.Equal("class1/", request.Fields["folder"]);
        Assert.Equal("\u0001\u0002\u0003\u0004\u0005", request.Fields["upload"]);
        Assert.Equal((int)UploadComponent.States.FINISHED, upload.currentState);
        Assert.Equal("tok-42", upload.successToken);
        Assert.Equal(new[] { "tok-42 homework" }, succeeded);
    }

    [Theory]
    [InlineData(500, "oops", "Server error")]
    [InlineData(200, "not json", "Response parsing fail")]
    public void AnUploadTheServerDoesNotAcceptEndsFailed(int status, string body, string message)
    {
        LoadMaster(server.Url + "upload", "lesson-bucket");
        server.Status = status;
        server.Body = body;
        UploadComponent upload = UploadButton(UploadComponent.TransferProtocol.EXTERNAL);
        List<string> failed = new List<string>();
        upload.onFailEvent.AddListener((code, error) => failed.Add(code + " " + error));

        Tap(ScreenCentre); // the button is in the middle of the screen
        Assert.True(StepUntil(() => upload.currentState != (int)UploadComponent.States.UPLOADING, 10));

        Assert.Single(server.Requests);
        Assert.Equal((int)UploadComponent.States.FAILED, upload.currentState);
        Assert.Equal(new[] { "-1 " + message }, failed);
        Assert.Equal(string.Empty, upload.successToken);
    }

    [Fact]
    public void CancellingTheFileDialogReturnsTheButtonToReadyWithoutUploading()
    {
        LoadMaster(server.Url + "upload", "lesson-bucket");
        Resources.Register("DialogWindows/FileDialog", EngineHost.BuildPrefab(BuildFileDialog));
        UploadComponent upload = UploadButton(UploadComponent.TransferProtocol.DIRECT);
        List<string> failed = new List<string>();
        upload.onFailEvent.AddListener((code, error) => failed.Add(code + " " + error));

        Tap(ScreenCentre); // the button is in the middle of the screen
        UnityEngine.Object.FindObjectOfType<FileDialog>().Cancel();
        Frames(2);

        Assert.Equal((int)UploadComponent.States.READY, upload.currentState);
        Assert.Empty(failed);
        Assert.Empty(server.Requests);
        Assert.Null(UnityEngine.Object.FindObjectOfType<FileDialog>());
    }

    // ---- helpers ----------------------------------------------------------------------------

    /// <summary>The sample book's Master.xml with the upload settings FileUploader reads.</summary>
    private static void LoadMaster(string uploadUrl, string bucket)
    {
        string master = File.ReadAllText(MasterXmlPath(global::Start.DefaultContentFolder));
        MasterData.LoadMasterXml(master.Replace("</Settings>",
            "<UploadServerURL>" + uploadUrl + "</UploadServerURL><UploadBucket>" + bucket + "</UploadBucket></Settings>"));
        Assert.Equal(uploadUrl, MasterData.UploadServerURL);
        Assert.Equal(bucket, MasterData.UploadBucket);
    }

    /// <summary>An upload button as a page holds it, in front of the main camera.</summary>
    private static UploadComponent UploadButton(UploadComponent.TransferProtocol protocol)
    {
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        cameraObject.AddComponent<Camera>();

        GameObject go = Inactive("Upload");
        GameObject image = Child(go.transform, "Image");
        image.AddComponent<MeshFilter>();
        image.AddComponent<MeshRenderer>();
        GameObject label = Child(go.transform, "Label");
        label.AddComponent<MeshRenderer>();
        go.AddComponent<BoxCollider>();
        go.AddComponent<SolnonexButtonBase>();
        UploadComponent upload = go.AddComponent<UploadComponent>();
        upload.mainImage = image.AddComponent<Image3D>();
        upload.labelMesh = label.AddComponent<TextMesh>();
        upload.showType = UploadComponent.ShowType.IMAGE;
        upload.transferProtocol = protocol;
        upload.uploadedFileName = "homework";
        upload.folderNameToUpload = "class1/";
        go.SetActive(true);
        upload.buttonSize = new Vector2(300f, 100f);
        Frames(1);
        return upload;
    }

    /// <summary>The DialogWindows/FileDialog prefab: path and file fields, the listing and its button templates.</summary>
    private static GameObject BuildFileDialog()
    {
        GameObject root = UiChild(null, "FileDialog");
        FileDialog dialog = root.AddComponent<FileDialog>();
        dialog.folderScroll = UiChild<ScrollRect>(root.transform, "Scroll");
        dialog.folderScroll.verticalScrollbar = UiChild<Scrollbar>(root.transform, "Scrollbar");
        dialog.folderContent = UiChild<RectTransform>(root.transform, "Content");
        dialog.pathInput = UiChild<InputField>(root.transform, "Path");
        dialog.fileInput = UiChild<InputField>(root.transform, "File");
        dialog.selectButton = TextButton(root.transform, "Select");
        dialog.fileButton = TextButton(root.transform, "FileButton");
        dialog.directoryButton = TextButton(root.transform, "DirectoryButton");
        return root;
    }

    /// <summary>A loopback HTTP endpoint that records each request (multipart fields parsed) and gives one fixed answer.</summary>
    private sealed class UploadServer : LoopbackServer
    {
        public sealed class Request
        {
            public string Method, Path, ContentType;
            public Dictionary<string, string> Fields = new Dictionary<string, string>();
        }

        private readonly ConcurrentQueue<Request> requests = new ConcurrentQueue<Request>();

        public volatile int Status = 200;
        public volatile string Body = "{}";

        public Request[] Requests { get { return requests.ToArray(); } }

        protected override void Answer(HttpListenerContext context)
        {
            MemoryStream body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            Request request = new Request { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, ContentType = context.Request.ContentType ?? "" };
            Match boundary = Regex.Match(request.ContentType, "boundary=\"?([^\";]+)");
            if (boundary.Success)
            {
                string text = Encoding.Latin1.GetString(body.ToArray());
                foreach (string part in text.Split("--" + boundary.Groups[1].Value))
                {
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    Match name = Regex.Match(part, "name=\"?([^\";\r]+)");
                    if (split >= 0 && name.Success)
                        request.Fields[name.Groups[1].Value] = part.Substring(split + 4, part.Length - split - 6);
                }
            }
            requests.Enqueue(request);
            byte[] data = Encoding.UTF8.GetBytes(Body);
            context.Response.StatusCode = Status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
