// Stand-in for UnityEngine's AsyncOperation and AssetBundleRequest (engine stand-in; see README).

namespace UnityEngine
{
    /// <summary>
    /// An operation a coroutine can wait for (the frame loop polls isDone). The stand-in's operations
    /// work from memory or disk and are finished when they are handed out, except asset loads
    /// (AssetBundleRequest), which finish on the next frame as in Unity.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        // isDone once Time.frameCount has passed this frame.
        internal int m_DoneAfterFrame = int.MinValue;

        internal AsyncOperation()
        {
        }

        public bool isDone
        {
            get { return Time.frameCount > m_DoneAfterFrame; }
        }

        public float progress
        {
            get { return isDone ? 1f : 0f; }
        }
    }

    /// <summary>Result of AssetBundle.LoadAssetAsync.</summary>
    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset)
        {
            this.asset = asset;
            m_DoneAfterFrame = Time.frameCount;
        }

        public Object asset { get; private set; }
    }
}
