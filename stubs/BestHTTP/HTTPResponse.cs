// Stand-in for BestHTTP's HTTPResponse (small working replacement on HttpClient; see README).
using System.Text;

namespace BestHTTP
{
    /// <summary>The server's answer to an HTTPRequest: status, reason phrase and body.</summary>
    public class HTTPResponse
    {
        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message ?? string.Empty;
            Data = data ?? new byte[0];
        }

        /// <summary>The HTTP status code, e.g. 200.</summary>
        public int StatusCode { get; private set; }

        /// <summary>The reason phrase sent with the status code.</summary>
        public string Message { get; private set; }

        /// <summary>The raw body.</summary>
        public byte[] Data { get; private set; }

        /// <summary>True for a 2xx status (and 304).</summary>
        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        /// <summary>The body decoded as UTF-8.</summary>
        public string DataAsText
        {
            get { return Encoding.UTF8.GetString(Data); }
        }
    }
}
