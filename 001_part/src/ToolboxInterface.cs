/*
 * Drives the toolbox buttons for six tools, each with an image, normal and selected sprites, an
 * animator and an aspect ratio fitter. The Toogle methods switch one tool between its two looks.
 * UpdateToolSprites puts every tool back to its normal sprite, and UpdateToolAspects matches each
 * fitter to its sprite's texture shape. PickTool sends the clicked index on to PaintController.
 * Nothing here keeps track of which tool is selected, so the caller decides which tools to toggle
 * on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolboxInterface : MonoBehaviour {
	
	// Here we link with other classes
	public PaintController paintController;

	public RectTransform pencilRect;
	public Animator pecilAnimatior;
	public Image pencilImage;
	public Sprite pencilNormalSprite;
	public Sprite pencilSeletedSprite;
	public AspectRatioFitter pencilAspectRatioFitter;

	public RectTransform brushRect;
	public Animator brushAnimatior;
	public Image brushImage;
	public Sprite brushNormalSprite;
	public Sprite brushSeletedSprite;
	public AspectRatioFitter brushAspectRatioFitter;

	public RectTransform magicBrushRect;
	public Animator magicBrushAnimatior;
	public Image magicBrushImage;
	public Sprite magicBrushNormalSprite;
	public Sprite magicBrushSeletedSprite;
	public AspectRatioFitter magicBrushAspectRatioFitter;

	public RectTransform sprayRect;
	public Animator sprayAnimatior;
	public Image sprayImage;
	public Sprite sprayNormalSprite;
	public Sprite spraySeletedSprite;
	public AspectRatioFitter sprayAspectRatioFitter;

	public RectTransform eraserRect;
	public Animator eraserAnimatior;
	public Image eraserImage;
	public Sprite eraserNormalSprite;
	public Sprite eraserSeletedSprite;
	public AspectRatioFitter eraserAspectRatioFitter;

	public RectTransform bucketRect;
	public Animator bucketAnimatior;
	public Image bucketImage;
	public Sprite bucketNormalSprite;
	public Sprite bucketSeletedSprite;
	public AspectRatioFitter bucketAspectRatioFitter;

	public Text toolNameText;

	/// <summary>
	/// Sets the normal sprites only; the animators' Selected flags are left as they are.
	/// </summary>
	public void UpdateToolSprites() {
		pencilImage.sprite = pencilNormalSprite;
		brushImage.sprite = brushNormalSprite;
		magicBrushImage.sprite = magicBrushNormalSprite;
		eraserImage.sprite = eraserNormalSprite;
		sprayImage.sprite = sprayNormalSprite;
		bucketImage.sprite = bucketNormalSprite;
	}

	/// <summary>
	/// A tool without a sprite keeps its previous ratio.
	/// </summary>
	public void UpdateToolAspects() {
		if(pencilImage.sprite != null) {
			// The float casts avoid integer division: a 100 by 300 texture gives 0.333 rather than
			// 0, and a 256 by 128 texture gives 2.
			pencilAspectRatioFitter.aspectRatio = (float)pencilImage.sprite.texture.width / (float)pencilImage.sprite.texture.height;
		}
		if(brushImage.sprite != null) {
			brushAspectRatioFitter.aspectRatio = (float)brushImage.sprite.texture.width / (float)brushImage.sprite.texture.height;
		}
		if(magicBrushImage.sprite != null) {
			magicBrushAspectRatioFitter.aspectRatio = (float)magicBrushImage.sprite.texture.width / (float)magicBrushImage.sprite.texture.height;
		}
		if(eraserImage.sprite != null) {
			eraserAspectRatioFitter.aspectRatio = (float)eraserImage.sprite.texture.width / (float)eraserImage.sprite.texture.height;
		}
		if(sprayImage.sprite != null) {
			sprayAspectRatioFitter.aspectRatio = (float)sprayImage.sprite.texture.width / (float)sprayImage.sprite.texture.height;
		}
		if(bucketImage.sprite != null) {
			bucketAspectRatioFitter.aspectRatio = (float)bucketImage.sprite.texture.width / (float)bucketImage.sprite.texture.height;
		}
	}

	// ON CLICK
	public void PickTool(int toolIndex) {
		// Without a linked PaintController the click is only logged.
		if(paintController != null) {
			paintController.OnClickTool(toolIndex);
		} else {
			UnifyDebugger.LogError("Unexpected error. PaintController script is not linked.");
		}
	}

	/// <summary>
	/// Passing true shows the selected sprite and sets the animator's Selected bool; false restores
	/// the normal sprite. Each toggle affects only its own tool.
	/// </summary>
	public void TooglePencil(bool selected) {
		pencilImage.sprite = (!selected ? pencilNormalSprite : pencilSeletedSprite);
		pecilAnimatior.SetBool("Selected", selected);
	}
	public void ToogleBrush(bool selected) {
		brushImage.sprite = (!selected ? brushNormalSprite : brushSeletedSprite);
		brushAnimatior.SetBool("Selected", selected);
	}
	public void ToogleMagicBrush(bool selected) {
		magicBrushImage.sprite = (!selected ? magicBrushNormalSprite : magicBrushSeletedSprite);
		magicBrushAnimatior.SetBool("Selected", selected);
	}
	public void ToogleEraser(bool selected) {
		eraserImage.sprite = (!selected ? eraserNormalSprite : eraserSeletedSprite);
		eraserAnimatior.SetBool("Selected", selected);
	}
	public void ToogleSpray(bool selected) {
		sprayImage.sprite = (!selected ? sprayNormalSprite : spraySeletedSprite);
		sprayAnimatior.SetBool("Selected", selected);
	}
	public void ToogleBucket(bool selected) {
		bucketImage.sprite = (!selected ? bucketNormalSprite : bucketSeletedSprite);
		bucketAnimatior.SetBool("Selected", selected);
	}
}
