// Stand-in for UnityEngine's WWW (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// A download a coroutine can wait for (keepWaiting => !isDone).
    /// - A URL that AssetBundle.Register knows is done at once without error (its bytes are the file's
    ///   when the file exists, else the 8 bytes "UnityFS\0" of a bundle signature); .assetBundle opens it.
    /// - file:// URLs (any number of slashes) and plain paths are read at once, in the constructor.
    /// - http:// and https:// go through HttpClient in the background; isDone turns true when the whole
    ///   response has arrived; error is set on failure or a non-2xx status ("404 Not Found").
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient s_Http = new HttpClient();

        /// <summary>What a registered bundle that has no file reads as: a bundle file's signature.</summary>
        private static readonly byte[] BundleSignature = Encoding.ASCII.GetBytes("UnityFS\0");

        private readonly string m_Url;
        private volatile bool m_IsDone;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;
        private float m_Progress;
        private CancellationTokenSource m_Cancel;
        private AssetBundle m_AssetBundle;
        private bool m_AssetBundleOpened;
        private MovieTexture m_Movie;
        private bool m_Disposed;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            Start(postData, headers);
        }

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public override bool keepWaiting
        {
            get { return !m_IsDone; }
        }

        public string error
        {
            get { return m_IsDone ? m_Error : null; }
        }

        public float progress
        {
            get { return m_IsDone ? 1f : m_Progress; }
        }

        public byte[] bytes
        {
            get { return m_IsDone ? m_Bytes : new byte[0]; }
        }

        /// <summary>Number of bytes downloaded.</summary>
        public int size
        {
            get { return m_IsDone ? m_Bytes.Length : 0; }
        }

        public string text
        {
            get { return m_IsDone ? TextAsset.DecodeText(m_Bytes) : string.Empty; }
        }

        /// <summary>A new Texture2D decoded from the bytes on each call (8x8 when they are no image).</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(2, 2);
                if (!tex.LoadImage(bytes))
                    tex.Resize(8, 8);
                return tex;
            }
        }

        /// <summary>The bundle registered for this URL (the same object on every call), or null.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_IsDone) return null;
                if (!m_AssetBundleOpened)
                {
                    m_AssetBundleOpened = true;
                    // The bundle is looked up by URL in the host's registry. The downloaded bytes
                    // are not decoded, whereas Unity builds the AssetBundle from the downloaded
                    // data.
                    m_AssetBundle = AssetBundle.Open(m_Url);
                    if (m_AssetBundle == null)
                        Debug.LogError("WWW.assetBundle: no bundle is registered for '" + m_Url + "'");
                }
                return m_AssetBundle;
            }
        }

        /// <summary>A MovieTexture for the file read (the same object on every call), or null before
        /// isDone; nothing is decoded (see MovieTexture).</summary>
        public MovieTexture movie
        {
            get
            {
                if (!m_IsDone) return null;
                if (m_Movie == null) m_Movie = MovieTexture.FromFile(FileNameOf(m_Url));
                return m_Movie;
            }
        }

        /// <summary>Decodes a WAV (PCM 8/16/24/32-bit or 32-bit float), named after the URL's file name; other formats give a silent one-sample clip.</summary>
        public AudioClip GetAudioClip(bool threeD)
        {
            // The threeD argument is ignored here, whereas Unity uses it to choose between a 2D
            // and a 3D clip.
            return AudioClip.FromFileBytes(bytes, FileNameOf(m_Url));
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            if (m_Cancel != null && !m_IsDone) m_Cancel.Cancel();
        }

        // ---- request

        private void Start(byte[] postData, Dictionary<string, string> headers)
        {
            if (string.IsNullOrEmpty(m_Url))
            {
                Finish(null, "URL is empty");
                return;
            }

            string scheme = SchemeOf(m_Url);
            bool remote = scheme == "http" || scheme == "https";
            // A server is asked unless the host registered a bundle at exactly this URL.
            if (remote ? AssetBundle.IsRegisteredAt(m_Url) : AssetBundle.IsRegistered(m_Url))
            {
                byte[] data = BundleSignature;
                if (scheme == "file" || scheme == string.Empty)
                {
                    string path = LocalPath(m_Url);
                    if (File.Exists(path)) data = ReadFile(path);
                }
                Finish((byte[])data.Clone(), null);
                return;
            }

            if (scheme == "http" || scheme == "https")
            {
                m_Cancel = new CancellationTokenSource();
                Task.Run(() => DownloadAsync(postData, headers, m_Cancel.Token));
                return;
            }

            if (scheme == "file" || scheme == string.Empty)
            {
                string path = LocalPath(m_Url);
                if (!File.Exists(path))
                {
                    Finish(null, "Couldn't open file " + path);
                    return;
                }
                try
                {
                    // The whole file is read during construction, so isDone is already true when
                    // the constructor returns; Unity completes file requests in a later frame like
                    // any other download.
                    Finish(ReadFile(path), null);
                }
                catch (Exception e)
                {
                    Finish(null, "Couldn't read file " + path + ": " + e.Message);
                }
                return;
            }

            Finish(null, "Unsupported protocol '" + scheme + "'");
        }

        private static byte[] ReadFile(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (MemoryStream ms = new MemoryStream())
            {
                fs.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private async Task DownloadAsync(byte[] postData, Dictionary<string, string> headers, CancellationToken token)
        {
            try
            {
                HttpMethod method = postData != null ? HttpMethod.Post : HttpMethod.Get;
                using (HttpRequestMessage request = new HttpRequestMessage(method, m_Url))
                {
                    string contentType = null;
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                                contentType = h.Value;
                            else
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (postData != null)
                    {
                        ByteArrayContent content = new ByteArrayContent(postData);
                        content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                        request.Content = content;
                    }

                    using (HttpResponseMessage response = await s_Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        long? length = response.Content.Headers.ContentLength;
                        byte[] data;
                        using (Stream stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                        using (MemoryStream ms = new MemoryStream())
                        {
                            byte[] buffer = new byte[81920];
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                            {
                                ms.Write(buffer, 0, read);
                                if (length.HasValue && length.Value > 0)
                                    m_Progress = Math.Min(0.99f, (float)ms.Length / length.Value);
                            }
                            data = ms.ToArray();
                        }

                        int code = (int)response.StatusCode;
                        string err = code >= 200 && code < 300 ? null : code + " " + response.ReasonPhrase;
                        Finish(data, err);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(null, "Request aborted");
            }
            catch (HttpRequestException e)
            {
                Finish(null, e.InnerException != null ? e.InnerException.Message : e.Message);
            }
            catch (Exception e)
            {
                Finish(null, e.Message);
            }
        }

        private void Finish(byte[] data, string error)
        {
            m_Bytes = data ?? new byte[0];
            m_Error = error;
            m_Progress = 1f;
            m_IsDone = true;
        }

        // ---- URLs

        private static string SchemeOf(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return "file";
            int sep = url.IndexOf("://", StringComparison.Ordinal);
            if (sep > 1) return url.Substring(0, sep).ToLowerInvariant();
            return string.Empty;
        }

        private static string LocalPath(string url)
        {
            return url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? FileUrlToPath(url) : url;
        }

        /// <summary>
        /// file:/p, file://p, file:///p, file:////p all name the absolute path /p (the project glues
        /// "file://" and "file:///" to absolute paths); file:///C:/p names C:/p. %-escapes are undone.
        /// </summary>
        internal static string FileUrlToPath(string url)
        {
            string s = url.Substring("file:".Length).Replace('\\', '/');
            int i = 0;
            while (i < s.Length && s[i] == '/') i++;
            string rest = s.Substring(i);
            int q = rest.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) rest = rest.Substring(0, q);
            if (rest.IndexOf('%') >= 0) rest = Uri.UnescapeDataString(rest);
            if (rest.Length >= 2 && rest[1] == ':' && char.IsLetter(rest[0])) return rest;
            return "/" + rest;
        }

        private static string FileNameOf(string url)
        {
            string s = url ?? string.Empty;
            int q = s.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) s = s.Substring(0, q);
            s = s.Replace('\\', '/');
            int slash = s.LastIndexOf('/');
            return slash >= 0 ? s.Substring(slash + 1) : s;
        }

        // ---- escaping (form encoding: space as '+', other reserved bytes as %XX)

        public static string EscapeURL(string s)
        {
            if (s == null) return null;
            if (s.Length == 0) return string.Empty;
            byte[] data = Encoding.UTF8.GetBytes(s);
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') ||
                    c == '-' || c == '_' || c == '.' || c == '*')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0) return s;
            List<byte> bytes = new List<byte>(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '+')
                {
                    bytes.Add((byte)' ');
                }
                else if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(e.GetBytes(c.ToString()));
                }
            }
            return e.GetString(bytes.ToArray());
        }

        private static bool IsHex(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }
    }
}
