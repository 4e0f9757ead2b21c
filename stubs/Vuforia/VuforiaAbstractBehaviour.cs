// Stand-in for the Vuforia AR engine's VuforiaAbstractBehaviour (plain; see README).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// The AR camera behaviour. Its Start "starts Vuforia": the camera device is opened, the
    /// ObjectTracker becomes available from TrackerManager and the started callbacks run. Nothing
    /// is ever rendered or tracked; see TrackableBehaviour.ReportStatus for feeding detections.
    /// Destroying the behaviour shuts the tracker and camera down again.
    /// </summary>
    public abstract class VuforiaAbstractBehaviour : MonoBehaviour
    {
        public enum WorldCenterMode
        {
            FIRST_TARGET,
            CAMERA
        }

        [SerializeField]
        private string appLicenseKey = string.Empty;

        [SerializeField]
        private WorldCenterMode worldCenterMode = WorldCenterMode.FIRST_TARGET;

        private bool hasStarted;

        private List<Action> startedCallbacks = new List<Action>();

        public void SetAppLicenseKey(string licenseKey)
        {
            appLicenseKey = licenseKey ?? string.Empty;
        }

        public void SetWorldCenterMode(WorldCenterMode value)
        {
            worldCenterMode = value;
        }

        /// <summary>Runs the callback when Vuforia has started (at once if it already has).</summary>
        public void RegisterVuforiaStartedCallback(Action callback)
        {
            if (callback == null)
            {
                return;
            }
            startedCallbacks.Add(callback);
            if (hasStarted)
            {
                callback();
            }
        }

        protected virtual void Start()
        {
            if (hasStarted)
            {
                return;
            }
            TrackerManager.Instance.Init();
            CameraDevice camera = CameraDevice.Instance;
            if (camera.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT))
            {
                camera.SelectVideoMode(CameraDevice.CameraDeviceMode.MODE_DEFAULT);
                camera.Start();
            }
            hasStarted = true;
            foreach (Action callback in startedCallbacks.ToArray())
            {
                callback();
            }
        }

        protected virtual void OnDestroy()
        {
            if (!hasStarted)
            {
                return;
            }
            hasStarted = false;
            TrackerManager.Instance.Deinit();
            CameraDevice.Instance.Stop();
            CameraDevice.Instance.Deinit();
        }
    }
}
