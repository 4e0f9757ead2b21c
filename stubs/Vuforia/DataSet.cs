// Stand-in for the Vuforia AR engine's DataSet (plain; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// A target data set. Load reads the data set XML (the .dat next to it is not read): every
    /// &lt;ImageTarget name="..."&gt; and &lt;CylinderTarget name="..."&gt; becomes a target and a
    /// new GameObject of that name carrying an ImageTargetBehaviour / CylinderTargetBehaviour.
    /// </summary>
    public class DataSet
    {
        private readonly List<Trackable> trackables = new List<Trackable>();

        internal DataSet()
        {
        }

        internal bool IsActive { get; set; }

        private string loadedPath;

        /// <summary>
        /// storageType is not read: the path is always taken as given, which is what Vuforia does
        /// for STORAGE_ABSOLUTE, the only value this stub's enum offers.
        /// </summary>
        public bool Load(string path, VuforiaUnity.StorageType storageType)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Vuforia: data set file not found: " + path);
                return false;
            }
            if (trackables.Count > 0)
            {
                Debug.LogError("Vuforia: the data set is already loaded from " + loadedPath);
                return false;
            }
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(path);
            }
            catch (Exception e)
            {
                Debug.LogError("Vuforia: data set " + path + " is not valid XML: " + e.Message);
                return false;
            }
            loadedPath = path;
            StateManager stateManager = TrackerManager.Instance.GetStateManager();
            foreach (XmlElement element in document.GetElementsByTagName("*"))
            {
                string name = element.GetAttribute("name");
                TrackableBehaviour behaviour;
                TargetImpl target;
                if (element.LocalName == "ImageTarget")
                {
                    target = new ImageTargetImpl(name, this);
                    behaviour = new GameObject(name).AddComponent<ImageTargetBehaviour>();
                }
                else if (element.LocalName == "CylinderTarget")
                {
                    target = new CylinderTargetImpl(name, this);
                    behaviour = new GameObject(name).AddComponent<CylinderTargetBehaviour>();
                }
                else
                {
                    continue;
                }
                trackables.Add(target);
                behaviour.Bind(target);
                stateManager.Add(behaviour);
            }
            return true;
        }

        public IEnumerable<Trackable> GetTrackables()
        {
            return trackables.ToArray();
        }
    }
}
