// Stand-in for BestHTTP's HTTPFormUsage (small working replacement on HttpClient; see README).
namespace BestHTTP.Forms
{
    /// <summary>
    /// How added fields are sent. Automatic: url-encoded when there are only text fields,
    /// multipart/form-data as soon as binary data is added.
    /// </summary>
    public enum HTTPFormUsage
    {
        Automatic,
        UrlEncoded,
        Multipart
    }
}
