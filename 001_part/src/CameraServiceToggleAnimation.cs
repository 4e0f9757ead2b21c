/*
 * Fades a CanvasGroup overlay out while the device camera is running and back in when it stops, by
 * polling DeviceCameraService.status in Update and driving alpha with iTween value tweens. A
 * fade-out ends by turning off raycast blocking; a fade-in turns it back on.
 * ForceLoadingImageToShow fades the overlay in and makes Update ignore the camera until
 * ReleaseForcedBehavior is called.
 */
using UnityEngine;
using System.Collections;
using TouchScript.Gestures;

public class CameraServiceToggleAnimation : MonoBehaviour
{
    public CanvasGroup targetCanvasGroup;

    public float fadePeriod = 0.8f;

    /// <summary>
    /// Set when a fade-out starts and left set after it finishes, so Update does not restart the
    /// fade every frame; cleared when the overlay is shown again.
    /// </summary>
    private bool disableInProgress = false;


    private bool _controlOverwrited = false;

    public bool controlOverwrited {
        get {
            return _controlOverwrited;
        }
    }

    public void ForceLoadingImageToShow()
    {
        // Cleared before OnStopCamera so the next Update cannot read a stale fade-out and start
        // another fade-in.
        _controlOverwrited = true;

        disableInProgress = false;

        OnStopCamera();
    }

    public void ReleaseForcedBehavior()
    {
        _controlOverwrited = false;
    }

    void Awake()
    {
    }

    void OnDestroy()
    {
    }

    void Update()
    {
        if (!_controlOverwrited)
        {
            if (DeviceCameraService.status == CameraServiceStatus.RUNNING)
            {
                if (gameObject.activeSelf && !disableInProgress)
                {
                    OnRunCamera();
                }
            }
            else
            {
                // Only shows the overlay again once a fade-out has started; the object stays
                // active while hidden so Update keeps running.
                if (disableInProgress)
                {
                    disableInProgress = false;

                    OnStopCamera();
                }
            }
        }
    }


    /// <summary>
    /// Event-handler shaped overload that forwards to the parameterless OnRunCamera.
    /// </summary>
    private void OnRunCamera(object sender, System.EventArgs e)
    {
        OnRunCamera();
    }

    private void OnRunCamera()
    {
        iTween.Stop(gameObject);

        disableInProgress = true;

        Hashtable defaults = iTween.Hash("from", targetCanvasGroup.alpha, "to", 0, "time", fadePeriod, "onupdate",
            "ApplyAlpha", "oncomplete", "ToggleGameObject", "oncompleteparams", false);

        iTween.ValueTo(gameObject, defaults);
    }

    private void OnStopCamera(object sender, System.EventArgs e)
    {
        OnStopCamera();
    }

    private void OnStopCamera()
    {
        iTween.Stop(gameObject);

        ToggleGameObject(true);

        Hashtable defaults = iTween.Hash("from", targetCanvasGroup.alpha, "to", 1.0f, "time", 0.8f, "onupdate",
            "ApplyAlpha");

        iTween.ValueTo(gameObject, defaults);
    }

    private void ApplyAlpha(float newValue)
    {
        if (targetCanvasGroup != null)
        {
            targetCanvasGroup.alpha = newValue;
        }
    }

    private void ToggleGameObject(bool setTo)
    {
        // Kept active while hidden so Update can show the overlay again when the camera stops.
        if (setTo)
        {
            gameObject.SetActive(true);
        }

        if (targetCanvasGroup != null)
        {
            targetCanvasGroup.blocksRaycasts = setTo;
        }
    }
}
