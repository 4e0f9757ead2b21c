// Stand-in for BestHTTP's HTTPRequest (small working replacement on HttpClient; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using BestHTTP.Forms;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength);

    /// <summary>
    /// One HTTP request sent through System.Net.Http.HttpClient. Fields and binary data added
    /// before Send become the body (multipart/form-data when FormUsage is Multipart or binary data
    /// was added, application/x-www-form-urlencoded otherwise). Upload progress and the finished
    /// callback are delivered on the main thread from HTTPUpdateDelegator.Update, i.e. during a
    /// later frame. The callback receives a null response when the server could not be reached.
    /// </summary>
    public class HTTPRequest
    {
        private const int UploadChunkSize = 16 * 1024;

        private static readonly HttpClient client = CreateClient();

        private readonly List<FormItem> formItems = new List<FormItem>();

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            FormUsage = HTTPFormUsage.Automatic;
            IsCookiesEnabled = true;
        }

        public Uri Uri { get; private set; }

        public HTTPMethods MethodType { get; set; }

        public OnRequestFinishedDelegate Callback { get; set; }

        public HTTPFormUsage FormUsage { get; set; }

        /// <summary>Kept for the caller; no cookie store is used, so no cookies are ever sent.</summary>
        public bool IsCookiesEnabled { get; set; }

        /// <summary>Kept for the caller; there is no response cache, so every request goes to the server.</summary>
        public bool DisableCache { get; set; }

        /// <summary>Called on the main thread with the bytes of the body sent so far and its length.</summary>
        public OnUploadProgressDelegate OnUploadProgress { get; set; }

        public void AddField(string fieldName, string value)
        {
            formItems.Add(new FormItem { Name = fieldName, Text = value ?? string.Empty });
        }

        public void AddBinaryData(string fieldName, byte[] content, string fileName, string mimeType)
        {
            formItems.Add(new FormItem
            {
                Name = fieldName,
                Binary = content ?? new byte[0],
                FileName = fileName ?? fieldName,
                MimeType = string.IsNullOrEmpty(mimeType) ? "application/octet-stream" : mimeType
            });
        }

        /// <summary>Forgets the fields and binary data added so far.</summary>
        public void Clear()
        {
            formItems.Clear();
        }

        /// <summary>
        /// Starts the request in the background and returns at once. The body is built here, so
        /// changes to the request after Send do not affect what is sent.
        /// </summary>
        public HTTPRequest Send()
        {
            HTTPUpdateDelegator delegator = HTTPUpdateDelegator.CheckInstance();
            HttpRequestMessage message = new HttpRequestMessage(MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, Uri);
            if (MethodType == HTTPMethods.Post && formItems.Count > 0)
            {
                HttpContent form = BuildForm();
                byte[] body = form.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                message.Content = new ProgressContent(body, form.Headers.ContentType, (sent, total) =>
                {
                    delegator.Post(() =>
                    {
                        if (OnUploadProgress != null)
                        {
                            OnUploadProgress(this, sent, total);
                        }
                    });
                });
            }
            Task.Run(() => Execute(message, delegator));
            return this;
        }

        private async Task Execute(HttpRequestMessage message, HTTPUpdateDelegator delegator)
        {
            HTTPResponse response = null;
            try
            {
                using (HttpResponseMessage answer = await client.SendAsync(message).ConfigureAwait(false))
                {
                    byte[] data = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, data);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("HTTPRequest " + Uri + " failed: " + e.Message);
                response = null;
            }
            finally
            {
                message.Dispose();
            }
            delegator.Post(() =>
            {
                if (Callback != null)
                {
                    Callback(this, response);
                }
            });
        }

        private HttpContent BuildForm()
        {
            bool hasBinary = formItems.Exists(item => item.Binary != null);
            if (FormUsage == HTTPFormUsage.Multipart || hasBinary)
            {
                MultipartFormDataContent multipart = new MultipartFormDataContent();
                foreach (FormItem item in formItems)
                {
                    HttpContent part;
                    ContentDispositionHeaderValue disposition = new ContentDispositionHeaderValue("form-data");
                    disposition.Name = Quote(item.Name);
                    if (item.Binary != null)
                    {
                        part = new ByteArrayContent(item.Binary);
                        part.Headers.ContentType = new MediaTypeHeaderValue(item.MimeType);
                        disposition.FileName = Quote(item.FileName);
                    }
                    else
                    {
                        part = new ByteArrayContent(Encoding.UTF8.GetBytes(item.Text));
                    }
                    part.Headers.ContentDisposition = disposition;
                    multipart.Add(part);
                }
                return multipart;
            }
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            foreach (FormItem item in formItems)
            {
                pairs.Add(new KeyValuePair<string, string>(item.Name, item.Text));
            }
            return new FormUrlEncodedContent(pairs);
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static HttpClient CreateClient()
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.UseCookies = false;
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            HttpClient result = new HttpClient(handler);
            result.Timeout = TimeSpan.FromSeconds(60);
            return result;
        }

        private class FormItem
        {
            public string Name;
            public string Text;
            public byte[] Binary;
            public string FileName;
            public string MimeType;
        }

        /// <summary>A prepared body written in chunks, reporting each chunk as upload progress.</summary>
        private class ProgressContent : HttpContent
        {
            private readonly byte[] body;
            private readonly Action<long, long> progress;

            public ProgressContent(byte[] body, MediaTypeHeaderValue contentType, Action<long, long> progress)
            {
                this.body = body;
                this.progress = progress;
                Headers.ContentType = contentType;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                long sent = 0;
                while (sent < body.Length)
                {
                    int count = (int)Math.Min(UploadChunkSize, body.Length - sent);
                    await stream.WriteAsync(body, (int)sent, count).ConfigureAwait(false);
                    sent += count;
                    progress(sent, body.Length);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = body.Length;
                return true;
            }
        }
    }
}
