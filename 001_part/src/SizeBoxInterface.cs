/*
 * Builds one size button per PaintSizeProperties entry under sizeGroup and routes clicks to
 * PaintController. DeploySize destroys the old children and instantiates the prefab for each size.
 * For each one it adds a PaintSizeButton that holds the index, the sprites and the per-tool sizes
 * and refers back to this component. PickSize forwards an index to paintController.OnClickSize.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SizeBoxInterface : MonoBehaviour {

	// Here we link with other classes
	public PaintController paintController;

	// SIZEPANEL SCRIPT PROPERTIES
	public RectTransform sizePanelPrefab;
	public RectTransform sizeGroup;
	public Sprite defaultUpSprite;
	public Sprite defaultDownSprite;

	/// <summary>
	/// Filled by DeploySize in creation order; a size whose prefab has no Button gets no entry.
	/// </summary>
	[HideInInspector] public List<PaintSizeButton> sizeProperties;

	//ON CLICK
	public void PickSize(int sizeIndex) {
		if(paintController != null) {
			paintController.OnClickSize(sizeIndex);
		}
		else {
			UnifyDebugger.LogError("Unexpected error. PaintController script is not linked.");
		}
	}

	// PAINT SIZE SECTION =============================================================================
	public void DeploySize(PaintSizeProperties[] sizes) {
		sizeProperties.Clear();

		// Children are collected first so the transform is not enumerated while its children are
		// being destroyed.
		List<Transform> preCleanChildren = new List<Transform>();
		foreach(Transform child in sizeGroup.transform) {
			preCleanChildren.Add(child);
		}
		for(int i = 0; i < preCleanChildren.Count; i++) {
			// DestroyImmediate removes the children at once, so afterwards the new panels are the
			// only children.
			UnityEngine.Object.DestroyImmediate(preCleanChildren[i].gameObject);
		}

		RectTransform panel = null;
		Button button = null;

		for(int i = 0; i < sizes.Length; i++) {
			panel = (RectTransform)Instantiate(sizePanelPrefab);
			// Passing false keeps the prefab's local layout instead of its world position.
			panel.transform.SetParent(sizeGroup.transform, false);
			panel.gameObject.layer = paintController.gameObject.layer;

			button = panel.GetComponentInChildren<Button>();
			if(button != null) {
				// Only the first child Image named SizeImage gets the up sprite.
				foreach(Image img in button.GetComponentsInChildren<Image>()) {
					if(img.name == "SizeImage") {
						img.sprite = sizes[i].upSprite;
						break;
					}
				}
				PaintSizeButton paintSizeButton = button.gameObject.AddComponent<PaintSizeButton>();
				sizeProperties.Add(paintSizeButton);
				paintSizeButton.sizeBoxInterface = this;
				// Index into the sizes array, counting any entries that were skipped.
				paintSizeButton.sizeIndex = i;
				paintSizeButton.button = button;
				paintSizeButton.upSprite = sizes[i].upSprite;
				paintSizeButton.downSprite = sizes[i].downSprite;
				paintSizeButton.sizePencilSize = sizes[i].toolSize[GL_TOOLS.PENCIL];
				paintSizeButton.sizeBrushSize = sizes[i].toolSize[GL_TOOLS.BRUSH];
				paintSizeButton.sizeMagicBrushSize = sizes[i].toolSize[GL_TOOLS.MAGIC_BRUSH];
				paintSizeButton.sizeEraserSize = sizes[i].toolSize[GL_TOOLS.ERASER];
				paintSizeButton.sizeSpraySize = sizes[i].toolSize[GL_TOOLS.SPRAY];
			}
			else {
				UnifyDebugger.LogError("Could not find color button component.");
			}
		}
	}

	public void UpdateButtonSprites() {
		foreach(PaintSizeButton sizePanel in sizeProperties) {
			sizePanel.UpdateSprite(false);
		}
	}
}
