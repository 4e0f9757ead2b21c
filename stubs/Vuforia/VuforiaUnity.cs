// Stand-in for the Vuforia AR engine's VuforiaUnity (plain; see README).
namespace Vuforia
{
    public static class VuforiaUnity
    {
        /// <summary>Where DataSet.Load looks for the file; STORAGE_ABSOLUTE: the path as given.</summary>
        public enum StorageType
        {
            STORAGE_ABSOLUTE
        }
    }
}
