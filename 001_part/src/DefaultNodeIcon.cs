using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RI Book node icon and download associated.
/// </summary>
public class DefaultNodeIcon : MenuIconBase
{
    public RawImage nodeImage;
    public AspectRatioFitter nodeImageAspect;

    /// <summary>Play search download component.</summary>
    public DownloadMeter downloadMeter;
    /// <summary>Download button canvas group.</summary>
    public CanvasGroup downloadButtonCanvasGroup;
    /// <summary>Download button half background. i.e. blue back image.</summary>
    public Image downloadButtonHalfBackground;
    /// <summary>Download button behind some change in the icon. i.e gray back image.</summary>
    public Image downloadButtonFullBackground;

    /// <summary>Node's rect transform.</summary>
    public RectTransform nodeRectTransform;
    /// <summary>Node's button behaviour.</summary>
    public Button nodeButton;
    /// <summary>Text displayed next to the node's icon.</summary>
    public Text nodeTitleText;

    /// <summary> Hierarchy depth menu object associated to this DefaultNodeIcon.</summary>
    [HideInInspector] public HierarchyDepthMenuObject parentHierarchyDepthMenuObject = null;
    /// <summary> Name of the channel selected. This attribute is used to restore the Node Title text on a new instantiation of this object. </summary>
    private string _nodeName = string.Empty;
    /// <summary>
    /// Set only by PrepareDownload; download clicks are refused until then.
    /// </summary>
    private bool downloadPrepared = false;
    private bool _downloadInProgress = false;
    /// <summary>
    /// A failed download turns the next click into a reset of the meter instead of a new attempt.
    /// </summary>
    private bool downloadFailed = false;

    public bool downloadInProgress 
    {
        get 
        {
            return _downloadInProgress;
        }
    }

    public string nodeName
    {
        get
        {
            return _nodeName;
        }
    }

    /// <summary>
    /// First click starts the download; after a failure, a click only hides the failure state and
    /// shows the button again.
    /// </summary>
    public void OnClickDownloadButton()
    {
        if(!downloadPrepared)
        {
            UnifyDebugger.LogError("Unexpected node download trial.");
            return;
        }

        if (!this.downloadFailed)
        {
            this.downloadMeter.Show(true);
            this.nodeButton.enabled = false;
            this.ShowDownloadButton(false);
            // Handlers are added on every start and never removed, so each retry adds another set
            // of subscriptions.
            this.downloadComponent.eventsList[DownloadComponent.evDownloadFinished] += this.DownloadFinished;
            this.downloadComponent.eventsList[DownloadComponent.evDownloadFailed] += this.DownloadFailed;
            this.downloadComponent.eventsList[DownloadComponent.evDownloadStarted] += this.DownloadStarted;
            // "No updates" is treated the same as a finished download.
            this.downloadComponent.eventsList[DownloadComponent.evHasNoUpdates] += this.DownloadFinished;
            _downloadInProgress = true;

            this.downloadComponent.DoTouch();
        }
        else
        {
            this.downloadMeter.Reset();
            this.downloadMeter.Show(false);
            this.ShowDownloadButton(true);
            this.downloadFailed = false;
        }
    }

    private void DownloadFinished(object sender, EventArgs args)
    {
        this.downloadMeter.Show(false);

        _downloadInProgress = false;

        // The whole template redraws so the row reflects the new package state; ClearIcons keeps
        // download-only icons only while a download is running.
        MenuManager.instance.currentTemplate.UpdateNodes();
    }

    private void DownloadFailed(object sender, EventArgs args)
    {
        _downloadInProgress = false;
        this.downloadMeter.downloadFailed = true;
        this.downloadFailed = true;
        // Re-enabled so a click on the node can reach OnClick, which routes to the failure reset.
        this.nodeButton.enabled = true;
    }
    private void DownloadStarted(object sender, EventArgs args)
    {

    }

    private void Awake()
    {
        // Each icon gets its own hidden, non-touchable download component, which the download
        // button drives through DoTouch.
        downloadComponent = (DownloadComponent)UnityEngine.Object.Instantiate(this.downloadComponentPrefab);
        downloadComponent.visibleSelf = false;
        downloadComponent.touchableSelf = false;
        downloadComponent.transform.SetParent(transform, false);
    }

    private void Update()
    {
        if(_downloadInProgress)
        {
            // Progress is assumed to be a 0..1 fraction and converted to the meter's 0..100 scale.
            this.downloadMeter.percentage = this.downloadComponent.progress * 100f;
        }
    }

    public void ShowDownloadButton(bool show)
    {
        this.downloadButtonCanvasGroup.alpha = show == false ? 0.0f : 1.0f;
        this.downloadButtonCanvasGroup.blocksRaycasts = show == false ? false : true;
        this.downloadButtonCanvasGroup.interactable = show == false ? false : true;
    }

    /// <summary>
    /// An icon with a node takes its prefix from the node; a download-only icon already has its
    /// prefix and shows it as the title with a full-size background.
    /// </summary>
    public override void PrepareDownload()
    {
        if(representedMenuNode != null)
        {
            // Without a prefix, the button is never shown and downloadPrepared stays false.
            if(string.IsNullOrEmpty(representedMenuNode.data.prefix))
            {
                UnifyDebugger.LogError("'Downloadable' node does not have a prefix defined.");
                return;
            }

            downloadComponent.packagePrefix = representedMenuNode.data.prefix;
        }
        else
        {
            nodeTitleText.text = downloadComponent.packagePrefix;
            downloadButtonFullBackground.enabled = true;
            downloadButtonHalfBackground.enabled = false;
            // Zero size delta with a zero position makes the button fill its parent, assuming its
            // anchors stretch.
            downloadButtonCanvasGroup.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 0f);
            downloadButtonCanvasGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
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
            nodeImage.texture = value;

            if(value != null)
            {
                // Keeps the image proportions; a zero-height texture gives an infinite or
                // undefined ratio.
                nodeImageAspect.aspectRatio = (float)value.width / value.height;
            }
        }
    }

    /// <summary>
    /// Calls a request to MenuManager in order to update all icons depending on the icon that has
    /// been pressed.
    /// </summary>
    public override void OnClick()
    {
        // A failed download takes priority, so a click resets the failure instead of navigating.
        if(downloadPrepared && downloadFailed)
        {
            OnClickDownloadButton();
            return;
        }
        else if(representedMenuNode == null)
        {
            UnifyDebugger.LogError("Trying to click an download only node.");
            return;
        }

        // Selection is recorded in the row before base handling, which renames the row header to
        // this node's name.
        this.parentHierarchyDepthMenuObject.SetSelection(this);
        base.OnClick();
    }

    /// <summary>
    /// Updates the buttons that compose the hierarchy vertical depth bar.
    /// </summary>
    public override void DrawIcon()
    {
        _nodeName = HierarchyManager.instance.nodeTree.GetNodeDisplayName(this.representedMenuNode);
        nodeTitleText.text = _nodeName;

        base.DrawIcon();
    }
}
