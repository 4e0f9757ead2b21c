// Stand-in for BestHTTP's HTTPMethods (small working replacement on HttpClient; see README).
namespace BestHTTP
{
    /// <summary>The HTTP verbs the project sends.</summary>
    public enum HTTPMethods
    {
        Get,
        Post
    }
}
