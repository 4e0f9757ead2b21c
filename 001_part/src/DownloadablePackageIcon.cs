using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Class used by the prefabs of an iconPrefab that should be downloadable.
/// </summary>
public class DownloadablePackageIcon : MonoBehaviour
{
    /// <summary>
    /// ImageMenuTemplate that will use this prefab
    /// </summary>
    public ImageMenuTemplate imageMenuTemplate;
    /// <summary>
    /// Progress Slider of the downloading
    /// </summary>
    public Slider progressSlider;
    /// <summary>
    /// Download Component that must be placed in the prefab
    /// </summary>
    public DownloadComponent downloadComponent;
    /// <summary>
    /// Prefix of the package to be Downloaded
    /// </summary>
    public Text packagePrefixText;
    /// <summary>
    /// Internal use to track the progress
    /// </summary>
    private bool trackProgress = false;

    /// <summary>
    /// Sets the icon with the relevant prefix provided.
    /// </summary>
    /// <param name="packagePrefix">Package prefix to be use to download the Package</param>
    public void SetIcon(string packagePrefix, ImageMenuTemplate _imageMenuTemplate)
    {
        // The check only logs; execution continues, so a missing packagePrefixText or
        // downloadComponent still fails at the assignments below.
        if (packagePrefixText == null || downloadComponent == null || imageMenuTemplate == null || packagePrefixText == null)
        {
            UnifyDebugger.LogError("Downloadable package icon dependencies are null. Please check the ImageMenuIcon scripts.");
        }

        // The passed template replaces any one set on the prefab, so ReloadMenu after a finished
        // download reaches the menu that spawned this icon.
        imageMenuTemplate = _imageMenuTemplate;
        packagePrefixText.text = packagePrefix;
        downloadComponent.packagePrefix = packagePrefix;
    }
    /// <summary>
    /// On the OnClick event from Unity UI
    /// </summary>
    public void OnClick()
    {
        // Handlers are added on every click and never removed, so each further click adds another
        // copy of each handler to the same component.
        downloadComponent.eventsList[DownloadComponent.evDownloadFinished] += DownloadFinished;
        downloadComponent.eventsList[DownloadComponent.evDownloadFailed] += DownloadFailed;
        downloadComponent.eventsList[DownloadComponent.evDownloadStarted] += DownloadStarted;
        // Progress is only shown once the component raises its started event; until then
        // trackProgress stays false and Update leaves the slider alone.
        downloadComponent.DoTouch();

    }
    /// <summary>
    /// Unity OnUpdate
    /// </summary>
    private void Update()
    {
        if (trackProgress)
        {
            // Copies the component's progress every frame while a download runs; the slider range
            // must match the scale of that progress value.
            progressSlider.value = downloadComponent.progress;
        }
    }
    /// <summary>
    /// Event method for Start Download
    /// </summary>
    /// <param name="sender">Object that sent the signal to start the download</param>
    /// <param name="args">Additional arguments if any</param>
    private void DownloadStarted(object sender, System.EventArgs args)
    {
        trackProgress = true;
        progressSlider.gameObject.SetActive(true);
    }
    /// <summary>
    /// Event method for Failed the Download
    /// </summary>
    /// <param name="sender">Object that sent the signal to Failed the download</param>
    /// <param name="args">Additional arguments if any</param>
    private void DownloadFailed(object sender, System.EventArgs args)
    {
        trackProgress = false;
        // Reset before hiding so a later retry starts the bar from zero rather than from the
        // failed value.
        progressSlider.value = 0;
        progressSlider.gameObject.SetActive(false);
    }
    /// <summary>
    /// Event method in case finished the Download
    /// </summary>
    /// <param name="sender">Object that sent the signal to finished the download</param>
    /// <param name="args">Additional arguments if any</param>
    private void DownloadFinished(object sender, System.EventArgs args)
    {
        // The menu is reloaded before this icon destroys itself; the destroyed entry stays in the
        // template's downloadableIcons list until DestroyDownloadPackagesIcons clears it.
        imageMenuTemplate.ReloadMenu();
        Destroy(gameObject);
    }
}
