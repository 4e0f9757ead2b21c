/*
 * Holds one size option's per-tool sizes along with its pressed and normal sprites, and forwards
 * its button's clicks to the size box with its sizeIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PaintSizeButton : MonoBehaviour {
	
	public SizeBoxInterface sizeBoxInterface;
	public Button button;
	public int sizeIndex;
	public Sprite upSprite;
	public Sprite downSprite;
	public float sizePencilSize = 2.5f;
	public float sizeBrushSize = 13f;
	public float sizeMagicBrushSize = 13f;
	public float sizeEraserSize = 13f;
	public float sizeSpraySize = 24f;

	private void Awake () {
		button.onClick.AddListener (PickSize);
	}

	/// <summary>
	/// Builds a new dictionary on each call with five tools. BUCKET and NONE have no entry, so
	/// indexing with them throws KeyNotFoundException.
	/// </summary>
	public Dictionary<GL_TOOLS, float> GetToolSizes () {
		Dictionary<GL_TOOLS, float> toolSizes =  new Dictionary<GL_TOOLS, float> ();
		toolSizes.Add (GL_TOOLS.BRUSH, sizeBrushSize);
		toolSizes.Add (GL_TOOLS.PENCIL, sizePencilSize);
		toolSizes.Add (GL_TOOLS.ERASER, sizeEraserSize);
		toolSizes.Add (GL_TOOLS.MAGIC_BRUSH, sizeMagicBrushSize);
		toolSizes.Add (GL_TOOLS.SPRAY, sizeSpraySize);
		return toolSizes;
	}

    public void PickSize() {
        sizeBoxInterface.PickSize(sizeIndex);
    }

    public void UpdateSprite (bool selected) {
        Image[] images = button.GetComponentsInChildren<Image>();
        foreach (Image img in images) {
            // Only the first child Image named SizeImage is changed; without one, nothing happens.
            if (img.name == "SizeImage") {
                img.sprite = ((selected)? downSprite: upSprite);
                return;
            }
        }
    }
}
