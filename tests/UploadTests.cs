/*
 * Drives an upload from a tap on the opened page, through the file dialog, to a local HTTP
 * endpoint. It then checks the multipart fields the endpoint received, the component's states and
 * its success or fail events. Each test starts the program with settings aimed at that endpoint
 * and sets the endpoint's answer before pressing. The endpoint records requests on its listener
 * thread in a queue the test reads afterwards, and Dispose stops it before the base teardown.
 */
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
/// UploadComponent -> UploadManager -> FileUploader -> BestHTTP -> a loopback endpoint, on the
/// page the start opened, the file chosen in the start's Resources file dialog.
/// </summary>
public class UploadTests : EngineTest
{
    /// <summary>
    /// One endpoint per test instance, so each test sees only its own requests.
    /// </summary>
    private readonly UploadServer server = new UploadServer();

    public override void Dispose()
    {
        server.Dispose();
        base.Dispose();
    }

    [Fact]
    public void PressingDirectUploadSendsTheChosenFileAndFinishesWithTheServerToken()
    {
        StartWithUploadServer();
        server.Body = "{\"status\":0,\"response\":\"OK\",\"token\":\"tok-42\"}";
        File.WriteAllBytes(Path.Combine(folder, "photo.jpg"), new byte[] { 1, 2, 3, 4, 5 });
        UploadComponent upload = UploadButton(UploadComponent.TransferProtocol.DIRECT);
        List<string> succeeded = new List<string>();
        upload.onSuccessEvent.AddListener((token, name) => succeeded.Add(token + " " + name));

        TapOnPage(upload);
        // With the direct protocol the tap opens the file dialog, and the component already
        // reports UPLOADING while a file is picked.
        Assert.Equal((int)UploadComponent.States.UPLOADING, upload.currentState);
        ChooseFile("photo.jpg");
        Assert.True(StepUntil(() => upload.currentState != (int)UploadComponent.States.UPLOADING, 10));

        UploadServer.Request request = Assert.Single(server.Requests);
        Assert.Equal("POST /upload", request.Method + " " + request.Path);
        Assert.StartsWith("multipart/form-data", request.ContentType);
        // uploadType 1 goes with the direct protocol here. filename and folder come from the
        // component and bucket from the settings, while upload holds the five file bytes as
        // Latin-1 characters.
        Assert.Equal("1", request.Fields["uploadType"]);
        Assert.Equal("homework", request.Fields["filename"]);
        Assert.Equal("lesson-bucket", request.Fields["bucket"]);
        Assert.Equal("class1/", request.Fields["folder"]);
        Assert.Equal("\u0001\u0002\u0003\u0004\u0005", request.Fields["upload"]);
        Assert.Equal((int)UploadComponent.States.FINISHED, upload.currentState);
        Assert.Equal("tok-42", upload.successToken);
        Assert.Equal(new[] { "tok-42 homework" }, succeeded);
        // A frame runs first so that the removal of the uploader object has taken effect.
        Frames(1);
        Assert.Null(GameObject.Find("FileUploader")); // the uploader's object goes with it
    }

    [Theory]
    [InlineData(500, "oops", "Server error")]
    [InlineData(200, "not json", "Response parsing fail")]
    [InlineData(200, "{\"status\":0,\"response\":\"OK\"}", "Download succeeded but token is empty")]
    public void AnUploadTheServerDoesNotAcceptEndsFailedAndIsTriedAgainOnTheNextPresses(int status, string body, string message)
    {
        // Each case is refused with fail code -1: a 500 status, a body that is not JSON, and JSON
        // without a token. The external protocol sends at the tap with no file dialog, so no file
        // is chosen.
        StartWithUploadServer();
        server.Status = status;
        server.Body = body;
        UploadComponent upload = UploadButton(UploadComponent.TransferProtocol.EXTERNAL);
        List<string> failed = new List<string>();
        upload.onFailEvent.AddListener((code, error) => failed.Add(code + " " + error));

        TapOnPage(upload);
        Assert.True(StepUntil(() => upload.currentState != (int)UploadComponent.States.UPLOADING, 10));

        Assert.Single(server.Requests);
        Assert.Equal((int)UploadComponent.States.FAILED, upload.currentState);
        Assert.Equal(new[] { "-1 " + message }, failed);
        Assert.Equal(string.Empty, upload.successToken);

        // The learner presses again (FAILED -> READY) and once more to send it again.
        server.Status = 200;
        server.Body = "{\"status\":0,\"response\":\"OK\",\"token\":\"tok-7\"}";
        // This first press only resets FAILED to READY without sending; the second press sends
        // again, giving two recorded requests and the new token.
        TapOnPage(upload);
        Assert.Equal((int)UploadComponent.States.READY, upload.currentState);
        TapOnPage(upload);
        Assert.True(StepUntil(() => upload.currentState != (int)UploadComponent.States.UPLOADING, 10));
        Assert.Equal(2, server.Requests.Length);
        Assert.Equal((int)UploadComponent.States.FINISHED, upload.currentState);
        Assert.Equal("tok-7", upload.successToken);
    }

    [Fact]
    public void AFileDialogThatGivesNothingToSendUploadsNothing()
    {
        StartWithUploadServer();
        File.WriteAllBytes(Path.Combine(folder, "empty.jpg"), new byte[0]);
        UploadComponent upload = UploadButton(UploadComponent.TransferProtocol.DIRECT);
        List<string> failed = new List<string>();
        upload.onFailEvent.AddListener((code, error) => failed.Add(code + " " + error));

        // Cancelled: back to READY, no failure.
        TapOnPage(upload);
        // Cancelling closes the dialog; after two frames the dialog is gone and the component is
        // READY.
        UnityEngine.Object.FindObjectOfType<FileDialog>().Cancel();
        Frames(2);
        Assert.Equal((int)UploadComponent.States.READY, upload.currentState);
        Assert.Empty(failed);
        Assert.Null(UnityEngine.Object.FindObjectOfType<FileDialog>());

        // An empty file: not sent, the upload ends FAILED (a press makes it READY again).
        TapOnPage(upload);
        ChooseFile("empty.jpg");
        Frames(2);
        Assert.Equal((int)UploadComponent.States.FAILED, upload.currentState);
        Assert.Equal(new[] { "-1 Empty file" }, failed);

        Assert.Empty(server.Requests);
        Assert.Null(GameObject.Find("FileUploader"));
    }

    // ---- helpers ----------------------------------------------------------------------------

    /// <summary>Starts the program on the sample book with the upload settings FileUploader reads
    /// (the loopback endpoint, bucket "lesson-bucket") and runs until the first page is open.</summary>
    private void StartWithUploadServer()
    {
        // The upload elements go just before the closing Settings tag of the copied master data;
        // the endpoint's base URL plus upload arrives there as the path /upload.
        OpenPage(content: CopySampleContent(master => master.Replace("</Settings>",
            "<UploadServerURL>" + server.Url + "upload</UploadServerURL><UploadBucket>lesson-bucket</UploadBucket></Settings>")));
        Assert.Equal(server.Url + "upload", MasterData.UploadServerURL);
        Assert.Equal("lesson-bucket", MasterData.UploadBucket);
    }

    /// <summary>An upload button as a page holds it, on the open page.</summary>
    private static UploadComponent UploadButton(UploadComponent.TransferProtocol protocol)
    {
        // The children carry the mesh components used by Image3D and TextMesh, and the collider
        // lets a tap hit the button.
        GameObject go = OnPage("Upload");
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

    /// <summary>In the open file dialog the learner goes to the test's folder and double-clicks the file.</summary>
    private void ChooseFile(string name)
    {
        FileDialog dialog = UnityEngine.Object.FindObjectOfType<FileDialog>();
        Assert.NotNull(dialog);
        // Submitting the folder in the path field lists its contents; the file's button is found
        // by its label text, and is null if none matches.
        dialog.pathInput.text = folder;
        dialog.InputPath(dialog.pathInput);
        Button file = Array.Find(dialog.folderContent.GetComponentsInChildren<Button>(), b => b.GetComponentInChildren<Text>().text == name);
        dialog.FileButtonClick(file);
        dialog.FileButtonClick(file);
    }

    /// <summary>A loopback HTTP endpoint that records each request (multipart fields parsed) and gives one fixed answer.</summary>
    private sealed class UploadServer : LoopbackServer
    {
        public sealed class Request
        {
            public string Method, Path, ContentType;
            public Dictionary<string, string> Fields = new Dictionary<string, string>();
        }

        /// <summary>
        /// Answer runs on the listener's thread while tests read on theirs, hence the concurrent
        /// queue and the volatile answer fields; Requests returns a snapshot.
        /// </summary>
        private readonly ConcurrentQueue<Request> requests = new ConcurrentQueue<Request>();

        public volatile int Status = 200;
        public volatile string Body = "{}";

        public Request[] Requests { get { return requests.ToArray(); } }

        protected override void Answer(HttpListenerContext context)
        {
            MemoryStream body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            // A missing content type becomes empty, so the boundary match fails instead of
            // throwing.
            Request request = new Request { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, ContentType = context.Request.ContentType ?? "" };
            Match boundary = Regex.Match(request.ContentType, "boundary=\"?([^\";]+)");
            if (boundary.Success)
            {
                // Latin-1 maps each byte to one character, so binary content survives decoding
                // byte for byte.
                string text = Encoding.Latin1.GetString(body.ToArray());
                // Each part reads CRLF, headers, blank line, content, CRLF; the preamble and the
                // closing part lack a blank line or a name and are skipped.
                foreach (string part in text.Split("--" + boundary.Groups[1].Value))
                {
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    Match name = Regex.Match(part, "name=\"?([^\";\r]+)");
                    // Content starts 4 characters after the blank line's index, and the
                    // 2-character CRLF before the next boundary is dropped. For example, a
                    // 60-character part with the blank line at 40 yields 14 characters from index
                    // 44. A repeated name keeps the last value.
                    if (split >= 0 && name.Success)
                        request.Fields[name.Groups[1].Value] = part.Substring(split + 4, part.Length - split - 6);
                }
            }
            // The request is queued before the answer is written, so once the client has its
            // response the test can already see the request.
            requests.Enqueue(request);
            byte[] data = Encoding.UTF8.GetBytes(Body);
            context.Response.StatusCode = Status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
