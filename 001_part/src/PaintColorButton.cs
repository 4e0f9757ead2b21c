/*
 * Forwards its button's clicks to the colour box, passing the colour index assigned when the
 * palette was built.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PaintColorButton : MonoBehaviour
{
  public int colorIndex;

  public ColorBoxInterface colorBoxInterface;

  public Button button;

  void Awake()
  {
    button.onClick.AddListener(PickColor);
  }

  public void PickColor()
  {
    colorBoxInterface.PickColor(colorIndex);
  }


}
