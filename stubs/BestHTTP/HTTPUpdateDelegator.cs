// Stand-in for BestHTTP's HTTPUpdateDelegator (small working replacement on HttpClient; see README).
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// Hidden component that brings request callbacks back to the main thread: the worker tasks
    /// of HTTPRequest queue their progress and completion here and Update runs them. It is made on
    /// the first Send and kept across scene loads; if it is destroyed (e.g. by EngineHost.Reset),
    /// the callbacks still queued on it are dropped and the next Send makes a new one.
    /// </summary>
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        private static HTTPUpdateDelegator instance;

        private readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();

        internal static HTTPUpdateDelegator CheckInstance()
        {
            if (instance == null)
            {
                GameObject go = new GameObject("HTTP Update Delegator");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<HTTPUpdateDelegator>();
            }
            return instance;
        }

        /// <summary>Queues an action to run on the main thread; callable from any thread.</summary>
        internal void Post(Action action)
        {
            pending.Enqueue(action);
        }

        private void Update()
        {
            Action action;
            while (pending.TryDequeue(out action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(instance, this))
            {
                instance = null;
            }
        }
    }
}
