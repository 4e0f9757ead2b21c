// Stand-in for the Vuforia AR engine's TrackerManager and StateManager (plain; see README).
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// Gives the ObjectTracker while Vuforia runs (between a VuforiaBehaviour's Start and its
    /// destruction; null otherwise) and the StateManager that knows the target objects.
    /// </summary>
    public class TrackerManager
    {
        private static TrackerManager instance;

        private readonly StateManager stateManager = new StateManager();

        private ObjectTracker objectTracker;

        public static TrackerManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TrackerManager();
                }
                return instance;
            }
        }

        public T GetTracker<T>() where T : Tracker
        {
            return objectTracker as T;
        }

        public StateManager GetStateManager()
        {
            return stateManager;
        }

        internal void Init()
        {
            if (objectTracker == null)
            {
                objectTracker = new ObjectTracker();
            }
        }

        internal void Deinit()
        {
            if (objectTracker != null)
            {
                objectTracker.Shutdown();
                objectTracker = null;
            }
        }
    }

    /// <summary>The target objects (TrackableBehaviours) made by loaded data sets.</summary>
    public class StateManager
    {
        private readonly List<TrackableBehaviour> behaviours = new List<TrackableBehaviour>();

        internal StateManager()
        {
        }

        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
        {
            behaviours.RemoveAll(b => b == null);
            return behaviours.ToArray();
        }

        /// <summary>Destroys the objects standing for the target: the whole GameObject or only the behaviour.</summary>
        public void DestroyTrackableBehavioursForTrackable(Trackable trackable, bool destroyGameObjects)
        {
            foreach (TrackableBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour == null)
                {
                    behaviours.Remove(behaviour);
                    continue;
                }
                if (trackable == null || behaviour.Trackable == null || behaviour.Trackable.ID != trackable.ID)
                {
                    continue;
                }
                behaviours.Remove(behaviour);
                if (destroyGameObjects)
                {
                    Object.Destroy(behaviour.gameObject);
                }
                else
                {
                    Object.Destroy(behaviour);
                }
            }
        }

        internal void Add(TrackableBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        internal void Forget(TrackableBehaviour behaviour)
        {
            behaviours.Remove(behaviour);
        }
    }
}
