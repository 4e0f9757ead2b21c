// Stand-in for UnityEngine.Assertions (engine stand-in; see README).

namespace UnityEngine.Assertions
{
    /// <summary>The project only imports this namespace (InAppFileUtil, TimerComponent,
    /// ValidationHashCheck) and calls none of its methods.</summary>
    public static class Assert
    {
    }
}
