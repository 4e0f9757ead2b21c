/*
 * Draws one entry of the simple list menu, either for a hierarchy node or for a download-only
 * package prefix, and runs that package's download. PrepareDownload gives the prefix to the
 * DownloadComponent created in Awake and shows the download button. OnClickDownloadButton then
 * subscribes to the component's events and starts it. While the download runs, Update copies its
 * progress onto the meter. Completion redraws the current template, and a failure leaves the entry
 * waiting for a click that clears the error.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SimpleListNodeIcon : MenuIconBase
{

  public CanvasGroup downloadButtonCanvasGroup;
  public Image downloadButtonHalfBackground;
  public Image downloadButtonFullBackground;
  public Button nodeButton;
  public Text nodeTitleText;
  public DownloadMeter downloadMeter;

  // stores the name of the node (no depends of representedNode, one time prepared and keep name when updated)
  string _nodeName = string.Empty;

  /// <summary>
  /// downloadPrepared must be set before any download click is accepted; downloadFailed makes the
  /// next click reset the meter instead of downloading.
  /// </summary>
  bool downloadPrepared;
  bool _downloadInProgress;
  bool downloadFailed;
  public bool downloadInProgress
  {
    get { return _downloadInProgress; }
  }
  public string nodeName
  {
    get {return _nodeName;}
  }


  public void OnClickDownloadButton()
  {
    if (!downloadPrepared)
    {
      UnifyDebugger.LogError("Unexpected node download trial.");
      return;
    }

    if (!downloadFailed)
    {
      downloadMeter.Show(true);
      nodeButton.enabled = false;
      ShowDownloadButton(false);

      downloadComponent.eventsList[DownloadComponent.evDownloadFinished] += DownloadFinished;
      downloadComponent.eventsList[DownloadComponent.evDownloadFailed] += DownloadFailed;
      downloadComponent.eventsList[DownloadComponent.evDownloadStarted] += DownloadStarted;
      // A package with nothing to update is treated as a finished download, so the meter hides and
      // the menu is redrawn.
      downloadComponent.eventsList[DownloadComponent.evHasNoUpdates] += DownloadFinished;

      // The flag is set before DoTouch, so Update tracks progress from the start; the list
      // template also keeps icons with this flag when it redraws.
      _downloadInProgress = true;

      downloadComponent.DoTouch();
    }
    else
    {
      downloadMeter.Reset();
      downloadMeter.Show(false);
      ShowDownloadButton(true);
      downloadFailed = false;
    }
  }

  void DownloadFinished(object sender, EventArgs args)
  {
    downloadMeter.Show(false);
    _downloadInProgress = false;

    MenuManager.instance.currentTemplate.UpdateNodes();
  }
  void DownloadFailed(object sender, EventArgs args)
  {
    _downloadInProgress = false;

    downloadMeter.downloadFailed = true;
    downloadFailed = true;

    // While downloadFailed holds, OnClick forwards to OnClickDownloadButton, which resets the
    // meter and shows the button again.
    nodeButton.enabled = true;
  }
  void DownloadStarted(object sender, EventArgs args)
  {
  }

  private void Awake()
  {
    downloadComponent = Instantiate(downloadComponentPrefab);

    // The component stays invisible and untouchable; this icon provides the visible button and
    // starts downloads itself through DoTouch.
    downloadComponent.visibleSelf = false;
    downloadComponent.touchableSelf = false;

    downloadComponent.transform.SetParent(transform, false);
  }

  void Update()
  {
    if (_downloadInProgress)
    {
      // Progress is scaled by 100 for the meter; for example, a progress of 0.35 shows as 35.
      downloadMeter.percentage = downloadComponent.progress * 100;
    }
  }

  // DownloadButton Functions
  public void ShowDownloadButton(bool show)
  {
    downloadButtonCanvasGroup.alpha = show ? 1 : 0;
    downloadButtonCanvasGroup.blocksRaycasts = show ? true : false;
    downloadButtonCanvasGroup.interactable = show ? true : false;
  }

  #region Download
  public override void PrepareDownload()
  {
    if (representedMenuNode != null)
    {
      if (string.IsNullOrEmpty(representedMenuNode.data.prefix))
      {
        UnifyDebugger.LogError("'Downloadable' node does not have a prefix defined.");
        return;
      }

      downloadComponent.packagePrefix = representedMenuNode.data.prefix;
    }
    else
    {
      // Without a node, the entry shows the bare prefix as its title and zeroes the button's size
      // delta and anchored position.
      nodeTitleText.text = downloadComponent.packagePrefix;
      downloadButtonFullBackground.enabled = true;
      downloadButtonHalfBackground.enabled = false;
      downloadButtonCanvasGroup.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
      downloadButtonCanvasGroup.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    ShowDownloadButton(true);

    downloadPrepared = true;
  }

  public override Texture currentTexture
  {
    get
    {
      return base.currentTexture;
    }
    set
    {
      base.currentTexture = value;
    }
  }
  #endregion

  #region Callbacks
  public override void OnClick()
  {
    if (downloadPrepared && downloadFailed)
    {
      OnClickDownloadButton();
      return;
    }

    if (representedMenuNode == null)
    {
      UnifyDebugger.LogError("Trying to click an download only node.");
      return;
    }

    base.OnClick();
  }
  #endregion

  public override void DrawIcon()
  {
    _nodeName = HierarchyManager.instance.nodeTree.GetNodeDisplayName(representedMenuNode);

    nodeTitleText.text = _nodeName;

    base.DrawIcon();
  }
}
