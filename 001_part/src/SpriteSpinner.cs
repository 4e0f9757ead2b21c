using UnityEngine;
using UnityEngine.UI;

public class SpriteSpinner : MonoBehaviour {
  public Sprite[] sprites;
  public float loopTime = 1;
  /// <summary>
  /// With one sprite, set this in the inspector as the number of rotation steps. With several
  /// sprites it is replaced by their count.
  /// </summary>
  public int totalSteps = 0;

  // Processing variables
  private float currentTime;
  private int currentStep;
  private Image myImage;

  private void Awake() {
    myImage = GetComponent<Image>();

    if (myImage == null || sprites.Length == 0) {
      enabled = false;
      Destroy(this);
      return;
    }

    // Calculate based image list
    if (sprites.Length > 1) {
      totalSteps = sprites.Length;
    }
  }

  /// <summary>
  /// Every enable restarts from the first step.
  /// </summary>
  private void OnEnable() {
    currentTime = 0;
    currentStep = 0;
    if (myImage == null || sprites.Length == 0) {
      return;
    }
    UpdateStep(currentStep);
  }

  // Update is called once per frame
  void Update() {
    // If the image is not visible
    if (!myImage.enabled) {
      // Paused while the Image is hidden; no time builds up.
      return;
    }

    // Asynchronous time
    currentTime += Time.deltaTime;

    // Update frame number if the loop is valid
    if (currentTime >= loopTime / totalSteps) {
      // Update Steps
      UpdateStep(currentStep);

      // Limit steps (well, if it has not come to the last frame)
      currentStep = (currentStep >= totalSteps - 1) ? 0 : currentStep + 1;

      // Reset the counter
      currentTime = 0;
    }
  }

  private void UpdateStep(int step) {
    if (sprites.Length == 1) {
      // A single sprite turns clockwise by 360 / totalSteps per step; 8 steps give 45 degrees
      // each.
      myImage.transform.localEulerAngles = new Vector3(0, 0, step * (360f / totalSteps) * -1);
    } else {
      // Count the number of sprites or switch sprites
      myImage.sprite = sprites[step];
    }
  }
}
