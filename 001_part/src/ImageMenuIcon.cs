using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class that represents an Icon that can be instantiated and drawn by a template. Example:
/// An Icon for a image node. The prefab have a image of an arrow pointing to left, and when clicked the menu 
/// will go back to the parent node. This class will draw the icon. The Template itself will decide where and how the icons are placed to create a menu type.
/// </summary>
public class ImageMenuIcon : MenuIconBase
{
    /// <summary>
    /// Size of the icon to be rendered
    /// </summary>
    public enum MenuIconImageSize
    {
        /// <summary>
        /// No image to be rendered
        /// </summary>
        NONE = 0,
        /// <summary>
        /// This means the Icon needs an image of 256 pixels.
        /// </summary>
        TEXTURE256 = 1,
        /// <summary>
        /// This means the Icon needs an image of 64 pixels
        /// </summary>
        TEXTURE64 = 2,
    }
    /// <summary>
    /// Represents the Transform of the image to be rendered (This wont be the prefab transform).
    /// More clear: if this prefab uses a image, this will be set to the spawned prefab, not the prefab transform. 
    /// A prefab is a dumb GameObject, it is not placed in the scene anywhere.
    /// </summary>
    public RectTransform iconRectTransform;
    /// <summary>
    /// RawImage component placed inside the prefab model.
    /// </summary>
    public RawImage image;
    /// <summary>
    /// LayoutElement component used to reserve +/- the space on the layout
    /// </summary>
    public LayoutElement imageLayoutElement;
    /// <summary>
    /// Text within Icon
    /// </summary>
    public Text titleText;
    /// <summary>
    /// Size of the image that will be rendered.
    /// </summary>
    public MenuIconImageSize menuIconImageSize;

    /// <summary>
    /// Current Texture placed in the RawImage
    /// </summary>
    public override Texture currentTexture
    {
        get
        {
            return base.currentTexture;
        }
        set
        {
            // The texture is assigned here and again in SetIconRectTransformSize; a null value
            // still clears the RawImage and base texture before the size step logs and returns.
            image.texture = value;
            base.currentTexture = value;
            SetIconRectTransformSize(value);
        }
    }
    /// <summary>
    /// RectTransform of the image. Advice, do not access the localPosition and scale of Unity, access this property. Otherwise might lead to strange behaviours.
    /// </summary>
    public override Rect iconRect
    {
        get
        {
            Vector3 pos = iconRectTransform.localPosition;
            // Built from localPosition and rect size, not world space, so the setter below is its
            // exact inverse for the same parent.
            return new Rect(pos.x, iconRectTransform.localPosition.y, iconRectTransform.rect.width, iconRectTransform.rect.height);
        }
        set
        {
            iconRectTransform.localPosition = value.position;
            // Sizes are set through the current anchors; with stretched anchors the resulting rect
            // can differ from the requested width and height.
            iconRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value.width);
            iconRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value.height);
        }
    }

    /// <summary>
    /// OnClick method from Unity UI
    /// </summary>
    public override void OnClick()
    {
        base.OnClick();
    }

    /// <summary>
    /// Implementation of the method to draw the icon.
    /// </summary>
    public override void DrawIcon()
    {
        titleText.text = HierarchyManager.instance.nodeTree.GetNodeDisplayName(representedMenuNode);
        // Every size case is empty, so menuIconImageSize currently only matters to the template's
        // NONE check.
        switch (menuIconImageSize)
        {
            case MenuIconImageSize.TEXTURE256:
                break;
            case MenuIconImageSize.TEXTURE64:
                break;
            case MenuIconImageSize.NONE:
                break;
        }
    }
    /// <summary>
    /// Give the imagme the right proportion.
    /// </summary>
    /// <param name="iconTexture">Texture to be used as Icon image</param>
    private void SetIconRectTransformSize(Texture iconTexture)
    {
        if (iconTexture == null)
        {
            UnifyDebugger.LogWarning("No texture could be found in node");
            return;
        }

        // Ratio of the space left for the image after the title, e.g. 200 wide by 250 high with a
        // 50 high title gives 200/200 = 1.
        float ratio = iconRectTransform.rect.width / (iconRectTransform.rect.height - titleText.rectTransform.rect.height);
        float textureRatio = ((float)iconTexture.width) / ((float)iconTexture.height);

        // A texture wider than that space is fitted by width, otherwise by height. E.g. a 400x200
        // texture (ratio 2) in the space above takes 200 wide by 100 high.
        bool isWiderRatio = ratio < textureRatio;

        if (isWiderRatio)
        {
            imageLayoutElement.minWidth = iconRectTransform.rect.width;
            imageLayoutElement.minHeight = iconRectTransform.rect.width / textureRatio;
        }
        else
        {
            // Height-limited case: a 100x200 texture (ratio 0.5) takes the full 200 high and 100
            // wide.
            imageLayoutElement.minHeight = iconRectTransform.rect.height - titleText.rectTransform.rect.height;
            imageLayoutElement.minWidth = (iconRectTransform.rect.height - titleText.rectTransform.rect.height) * textureRatio;
        }
        image.texture = iconTexture;
    }
}
