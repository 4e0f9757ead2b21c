/*
 * Slides a GPS message panel and a sensor message panel in and out with iTween value tweens, and
 * raises an event whenever either service is reported lost or regained. Awake records each
 * resizable panel's starting rect, which the Update*MessageSize methods use to scale a panel to
 * its current width. The On* handlers tween a relative position between 0 and 1, starting from the
 * last value applied, and iTween calls the matching Change*TargetPosition method by name on each
 * step to move the panel.
 */
using UnityEngine;
using System.Collections;

public class ARMessageToggleAnimation : MonoBehaviour
{
    /// <summary>
    /// lostService is true when a service went away: OnGPSDisable and OnSensorDisable pass true,
    /// OnGPSEnable passes false.
    /// </summary>
    public delegate void ServiceStatusChanged(bool lostService);

    #region PublicAttributes

    public RectTransform targetGPSMessagePanel;
    public RectTransform targetGPSMessageResizablePanel;

    public GyroscopeCompassController sensorControllerReference;

    public RectTransform targetSensorMessagePanel;
    public RectTransform targetSensorMessageResizablePanel;

    public RectTransform targetGPSParent;
    public RectTransform targetSensorParent;

    public bool changeHorizontalMovemente;

    public float animationPeriod = 0.4f;
    public bool changeVerticalMovemente = true;

    /// <summary>
    /// When false the On* handlers skip the animation but still raise their events.
    /// </summary>
    public bool enabled = true;

    #endregion

    #region PrivateAttributes

    private bool GPSStatusChanged;
    private bool lastGPSStatus;

    private bool sensorMessageDisplayed;

    /// <summary>
    /// Last relative position applied to the GPS panel: 1 leaves it at its resting offset, 0 moves
    /// it by its full height (or half its width). New tweens start from here, so a reversal
    /// mid-slide continues instead of jumping.
    /// </summary>
    private float currentGPSRelativeTargetPosition = 1.0f;
    private float currentSensorRelativeTargetPosition = 1.0f;

    private Rect initialGPSMessageRect;
    private Rect initialSensorMessageRect;

    #endregion

    public event ServiceStatusChanged onGPSStatusChanged;
    public event ServiceStatusChanged onARSensorsStatusChanged;

    #region Inherited

    void Awake()
    {
        targetGPSMessagePanel.SetAsLastSibling();
        targetSensorMessagePanel.SetAsLastSibling();

        // Captured in Awake, before any resizing, so later scale factors compare against the
        // starting size.
        initialGPSMessageRect = targetGPSMessageResizablePanel.rect;
        initialSensorMessageRect = targetSensorMessageResizablePanel.rect;
    }

    void Update()
    {
    }

    #endregion

    public void UpdateGPSMessageSize()
    {
        // For example, a panel now 300 wide with a starting width of 200 gives 1.5: the height
        // becomes 1.5 times the starting height and the inner panel is scaled by 1.5.
        float scaleFactor = targetGPSMessagePanel.rect.width/initialGPSMessageRect.width;

        targetGPSMessagePanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            initialGPSMessageRect.height*scaleFactor);

        targetGPSMessageResizablePanel.transform.localScale = new Vector3(1, 1, 1)*scaleFactor;
    }

    public void OnGPSDisable()
    {
        if (enabled)
        {
            iTween.Stop(gameObject);

            // iTween invokes ChangeGPSTargetPosition by name on this object at each step, so
            // renaming that private method stops the panel from moving.
            Hashtable defaults = iTween.Hash("from", currentGPSRelativeTargetPosition, "to", 0, "time", animationPeriod,
                "onupdate", "ChangeGPSTargetPosition", "onupdatetarget", gameObject);

            iTween.ValueTo(targetGPSMessagePanel.gameObject, defaults);
        }

        if (onGPSStatusChanged != null)
            onGPSStatusChanged(true);
    }

    public void OnGPSEnable()
    {
        if (enabled)
        {
            iTween.Stop(gameObject);

            Hashtable defaults = iTween.Hash("from", currentGPSRelativeTargetPosition, "to", 1.0f, "time",
                animationPeriod,
                "onupdate", "ChangeGPSTargetPosition", "onupdatetarget", gameObject);

            iTween.ValueTo(targetGPSMessagePanel.gameObject, defaults);
        }

        if (onGPSStatusChanged != null)
            onGPSStatusChanged(false);
    }

    public void UpdateSensorMessageSize()
    {
        float scaleFactor = targetSensorMessagePanel.rect.width/initialSensorMessageRect.width;

        targetSensorMessagePanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            initialSensorMessageRect.height*scaleFactor);

        targetSensorMessageResizablePanel.transform.localScale = new Vector3(1, 1, 1)*scaleFactor;
    }

    public void OnSensorDisable()
    {
        if (enabled)
        {
            iTween.Stop(gameObject);

            // The GPS panel is deactivated before the sensor panel slides.
            ToggleGPSMessageGameObject(false);

            Hashtable defaults = iTween.Hash("from", currentSensorRelativeTargetPosition, "to", 0.0f, "time",
                animationPeriod,
                "onupdate", "ChangeSensorTargetPosition", "onupdatetarget", gameObject);

            iTween.ValueTo(targetSensorMessagePanel.gameObject, defaults);
        }

        if (onARSensorsStatusChanged != null)
            onARSensorsStatusChanged(true);
    }

    private void ToggleGPSMessageGameObject(bool setTo)
    {
        targetGPSMessagePanel.gameObject.SetActive(setTo);
    }

    private void ToggleSensorMessageGameObject(bool setTo)
    {
        targetSensorMessagePanel.gameObject.SetActive(setTo);
    }

    private void ChangeGPSTargetPosition(float newValue)
    {
        Vector3 newPosition = new Vector3();

        newPosition = targetGPSMessagePanel.localPosition;

        // Stored before positioning so the next tween can start from this value.
        currentGPSRelativeTargetPosition = newValue;

        // E.g. height 100 and newValue 0.25 give y = -75; at 1 the offset is 0, at 0 it is -100.
        if (changeVerticalMovemente)
            newPosition.y = -targetGPSMessagePanel.rect.height*(1.0f - newValue);

        if (changeHorizontalMovemente)
            newPosition.x = -targetGPSMessagePanel.rect.width/2*(1.0f - newValue);

        // With a parent set, half its height and width are added to the offsets, e.g. a parent 400
        // high turns y = -75 into 125.
        if (targetGPSParent != null)
        {
            if (changeVerticalMovemente)
                newPosition.y += targetGPSParent.rect.height/2.0f;

            if (changeHorizontalMovemente)
                newPosition.x += targetGPSParent.rect.width/2.0f;
        }

        targetGPSMessagePanel.localPosition = newPosition;
    }

    private void ChangeSensorTargetPosition(float newValue)
    {
        Vector3 newPosition = new Vector3();

        newPosition = targetSensorMessagePanel.localPosition;

        currentSensorRelativeTargetPosition = newValue;

        if (changeVerticalMovemente)
            newPosition.y = -targetSensorMessagePanel.rect.height*(1.0f - newValue);

        if (changeHorizontalMovemente)
            newPosition.x = -targetSensorMessagePanel.rect.width/2*(1.0f - newValue);

        if (targetSensorParent != null)
        {
            if (changeVerticalMovemente)
                newPosition.y += targetSensorParent.rect.height/2.0f;

            if (changeHorizontalMovemente)
                newPosition.x += targetSensorParent.rect.width/2.0f;
        }

        targetSensorMessagePanel.localPosition = newPosition;
    }
}
