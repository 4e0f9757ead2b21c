/*
 * Builds a palette of clickable colour swatches and routes each click back to the paint controller
 * by colour index. DeployColors destroys the existing children of colorGroup. It then creates one
 * prefab per colour, tints the child image named ColorImage, records that image in colorPanels,
 * and attaches a PaintColorButton holding the colour's index. ApplyNewNormalColorSprite later
 * swaps the sprite on every recorded swatch image.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ColorBoxInterface : MonoBehaviour
{
  public PaintController paintController;

  public RectTransform colorPanelPrefab;
  public RectTransform colorGroup;

  [HideInInspector]
  public List<RectTransform> colorPanels;

  public void PickColor(int colorIndex)
  {
    if (paintController != null)
    {
      paintController.OnClickColor(colorIndex);
    }
    else
    {
      UnifyDebugger.LogError("Unexpected error. PaintController script is not linked.");
    }
  }

  public void DeployColors(Color[] colors)
  {
    colorPanels.Clear();

    // Children are copied into a list before destruction, so the hierarchy is not changed while it
    // is still being enumerated.
    List<Transform> colorPanelsTransform = new List<Transform>();

    foreach (Transform colorPanelTransform in colorGroup.transform)
    {
      colorPanelsTransform.Add(colorPanelTransform);
    }

    for (int i = 0; i < colorPanelsTransform.Count; i++)
    {
      DestroyImmediate(colorPanelsTransform[i].gameObject);
    }

    RectTransform newColor = null;

    Button button = null;

    for (int j = 0; j < colors.Length; j++)
    {
      newColor = Instantiate(colorPanelPrefab);

      newColor.transform.SetParent(colorGroup.transform, false);

      newColor.gameObject.layer = paintController.gameObject.layer;

      button = newColor.GetComponentInChildren<Button>();
      if (button != null)
      {
        Image[] buttonImages = button.GetComponentsInChildren<Image>();

        foreach (Image image in buttonImages)
        {
          // Only the first image named ColorImage is tinted. If a swatch has none, nothing is
          // added to colorPanels, so positions in colorPanels can stop matching colour indexes.
          if (image.name == "ColorImage")
          {
            image.color = colors[j];
            colorPanels.Add(image.rectTransform);
            break;
          }
        }

        PaintColorButton paintColorButton = button.gameObject.AddComponent<PaintColorButton>();
        paintColorButton.colorBoxInterface = this;
        paintColorButton.colorIndex = j;
        paintColorButton.button = button;
      }
      else
      {
        UnifyDebugger.LogError("Could not find color button component.");
      }
    }
  }
  public void ApplyNewNormalColorSprite(Sprite newSprite)
  {
    foreach (RectTransform colorImage in colorPanels)
    {
      Image image = colorImage.GetComponent<Image>();
      if (image != null)
      {
        image.sprite = newSprite;
      }
      else
      {
        UnifyDebugger.LogError("Could not find  Image component");
      }
    }
  }
}
