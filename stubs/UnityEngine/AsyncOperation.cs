// Stand-in for UnityEngine's AsyncOperation and AssetBundleRequest (engine stand-in; see README).

namespace UnityEngine
{
    /// <summary>
    /// An operation a coroutine can wait for (the frame loop polls isDone). The stand-in's loads are
    /// from memory or disk and finish at once, so these are created already done unless a caller
    /// (e.g. a scene load) completes them later through <see cref="SetDone"/>.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool m_IsDone;
        private float m_Progress;

        internal AsyncOperation(bool done = true)
        {
            if (done) SetDone();
        }

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public float progress
        {
            get { return m_Progress; }
        }

        internal void SetDone()
        {
            m_IsDone = true;
            m_Progress = 1f;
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
