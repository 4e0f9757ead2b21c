// Stand-in for the Vuforia AR engine's trackers (Tracker, ObjectTracker; plain; see README).
using System.Collections.Generic;

namespace Vuforia
{
    public abstract class Tracker
    {
        public bool IsActive { get; protected set; }

        public abstract bool Start();

        public abstract void Stop();
    }

    /// <summary>
    /// Keeps the data sets and which of them are active. As in Vuforia, data sets are activated,
    /// deactivated and destroyed only while the tracker is stopped, and an active data set cannot
    /// be destroyed.
    /// </summary>
    public class ObjectTracker : Tracker
    {
        private readonly List<DataSet> dataSets = new List<DataSet>();

        internal ObjectTracker()
        {
        }

        public override bool Start()
        {
            IsActive = true;
            return true;
        }

        public override void Stop()
        {
            IsActive = false;
        }

        public DataSet CreateDataSet()
        {
            DataSet dataSet = new DataSet();
            dataSets.Add(dataSet);
            return dataSet;
        }

        public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
        {
            if (dataSet == null || !dataSets.Contains(dataSet) || dataSet.IsActive)
            {
                return false;
            }
            if (destroyTrackables)
            {
                StateManager stateManager = TrackerManager.Instance.GetStateManager();
                foreach (Trackable trackable in dataSet.GetTrackables())
                {
                    stateManager.DestroyTrackableBehavioursForTrackable(trackable, true);
                }
            }
            dataSets.Remove(dataSet);
            return true;
        }

        public bool ActivateDataSet(DataSet dataSet)
        {
            if (dataSet == null || !dataSets.Contains(dataSet) || IsActive)
            {
                return false;
            }
            dataSet.IsActive = true;
            return true;
        }

        public bool DeactivateDataSet(DataSet dataSet)
        {
            if (dataSet == null || !dataSets.Contains(dataSet) || IsActive || !dataSet.IsActive)
            {
                return false;
            }
            dataSet.IsActive = false;
            return true;
        }

        /// <summary>Vuforia shutting down: stops and forgets every data set.</summary>
        internal void Shutdown()
        {
            IsActive = false;
            foreach (DataSet dataSet in dataSets)
            {
                dataSet.IsActive = false;
            }
            dataSets.Clear();
        }
    }
}
