/*
 * Base for webcam selectors; deviceId starts at -1, which FindVuforiaObjectInEditor skips, and
 * both overridable hooks do nothing here.
 */
using UnityEngine;

public class WebCamSelectorBase : MonoBehaviour {
    public int deviceId = -1;

    public virtual void SetCameraDeviceId(int deviceId) {
    }

    public virtual void Setup() {
    }
}
