/*
 * Shows download progress as an image fill, a slider and a rounded percentage text, and switches
 * between a progress panel and a failure panel. The percentage setter either applies a value at
 * once or hands a large jump to an iTween value tween, whose update and complete callbacks share
 * currentValue and animationFinished with the direct path.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DownloadMeter : MonoBehaviour
{
    public Image downloadImage;
    public Slider downloadSlider;
    public Text percentageText;

    public CanvasGroup canvasGroup;
    public CanvasGroup downloadFailPanelCanvasGroup;
    public CanvasGroup downloadProgressPanelCanvasGroup;

    public float smoothFillPeriod = 1.5f;

    /// <summary>
    /// Shown value on the 0..100 scale; the tween starts from it.
    /// </summary>
    private float currentValue = 0f;
    private bool _downloadFailed = false;
    private float _percentage = 0f;
    private bool animationFinished = true;

    public bool downloadFailed
    {
        get 
        {
            return _downloadFailed;
        }
        set
        {
            _downloadFailed = value;
            UpdatePanels();
        }
    }

    public float percentage
    {
        get 
        {
            return _percentage;
        }
        set
        {
            // A jump over 30 points is tweened, e.g. 10 to 50; a smaller step such as 10 to 25 is
            // drawn at once, but only when no tween is running, otherwise the running tween keeps
            // its target.
            if(Mathf.Abs(value - _percentage) > 30f)
            {
                SetFillBarSmoothly(value);
            }
            else if(animationFinished)
            {
                SmoothUpdate(value);
            }

            _percentage = value;
        }
    }

    private void SetFillBarSmoothly(float targetPercentage)
    {
        // Stopping the previous tween lets the new one start from the value actually shown.
        iTween.Stop(gameObject);
        animationFinished = false;

        Hashtable targetIdleValues = iTween.Hash(
            "from", this.currentValue,
            "to", targetPercentage,
            "time", this.smoothFillPeriod,
            "onupdate", "SmoothUpdate",
            "oncomplete", "OnSmoothUpdateFinish"
        );

        iTween.ValueTo(gameObject, targetIdleValues);
    }

    private void SmoothUpdate(float newValue)
    {
        if(downloadImage != null)
        {
            downloadImage.fillAmount = newValue / 100f;
        }

        if(percentageText != null)
        {
            // "F0" rounds, so 42.6 shows as "43".
            percentageText.text = newValue.ToString("F0");
        }

        if(downloadSlider != null)
        {
            downloadSlider.value = newValue / 100f;
        }

        currentValue = newValue;
    }

    private void OnSmoothUpdateFinish()
    {
        this.animationFinished = true;
    }

    private void UpdatePanels()
    {
        this.downloadFailPanelCanvasGroup.alpha = _downloadFailed == false ? 0f : 1f;
        this.downloadProgressPanelCanvasGroup.alpha = _downloadFailed == false ? 1f : 0f;
        // A failed state makes the meter non-interactive and lets clicks pass through it.
        this.canvasGroup.interactable = _downloadFailed == false ? true : false;
        this.canvasGroup.blocksRaycasts = _downloadFailed == false ? true : false;
    }

    public void Show(bool show)
    {
        this.canvasGroup.alpha = show == false ? 0f : 1f;
        UpdatePanels();
    }

    public void Reset()
    {
        // Goes through the setter, so resetting from 80 tweens down to 0 instead of jumping.
        percentage = 0f;
        downloadFailed = false;
    }
}
