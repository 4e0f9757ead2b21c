// Stand-in for UnityEngine's AsyncOperation and AssetBundleRequest (engine stand-in; see README).

namespace UnityEngine
{
    /// <summary>
    /// An operation a coroutine can wait for (the frame loop polls isDone). The stand-in's operations
    /// work from memory or disk and are finished when they are handed out.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation()
        {
        }

        public bool isDone
        {
            get { return true; }
        }

        public float progress
        {
            get { return 1f; }
        }
    }

    /// <summary>Result of AssetBundle.LoadAssetAsync.</summary>
    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset)
        {
            this.asset = asset;
        }

        public Object asset { get; private set; }
    }
}
