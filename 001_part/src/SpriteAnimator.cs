using UnityEngine;

/// <summary>
/// Sprite animator
/// </summary>
public class SpriteAnimator : MonoBehaviour {
  /// <summary>
  /// Sprite sheet to change the character
  /// </summary>
  public Texture spritesheet;

  /// <summary>
  /// Time period of a spritesheet
  /// </summary>
  public float loopTime = 1;

  // Count total frames
  private int totalSteps {
    // Frames are square and in one row: a 512×128 sheet gives 4 frames.
    get { return Mathf.RoundToInt((float)spritesheet.width / (float)spritesheet.height); }
  }

  // Current time
  private float currentTime;

  // Current frame
  private int currentStep;

  // Use this for initialization
  private void Start() {
    // Get main texture sprite sheet
    if (spritesheet == null) {
      // Falls back to the material's main texture when none is assigned.
      spritesheet = GetComponent<Renderer>().sharedMaterial.mainTexture;
    }

    // Destroy if sprite sheet is still null
    if (spritesheet == null) {
      enabled = false;
      Destroy(this);
      return;
    }

    // Writes to sharedMaterial, so every renderer sharing it animates together. Each frame lasts
    // loopTime / frames (1s / 4 = 0.25s), and step 2 of 4 sets offset 0.5.
    UpdateStep(0);
  }

  // Update is called once per frame
  void Update() {
    // Asynchronous time
    currentTime += Time.deltaTime;

    // Update frame number if the time has come to count
    if (currentTime >= loopTime / totalSteps) {
      // Update Steps
      UpdateStep(currentStep);

      // Limit steps (well, if it has not come to the last frame)
      currentStep = (currentStep >= totalSteps - 1) ? 0 : currentStep + 1;

      // Reset the count
      currentTime = 0;
    }
  }

  /// <summary>
  /// Update the animation every time
  /// </summary>
  /// <param name="step">Step.</param>
  private void UpdateStep(int step) {
    // Define the scale of the sprite resolution (large number for sprite sheets)
    GetComponent<Renderer>().sharedMaterial.mainTextureScale = new Vector2((float)1 / totalSteps, 1);

    // Define the character position
    GetComponent<Renderer>().sharedMaterial.mainTextureOffset = new Vector2(step * GetComponent<Renderer>().sharedMaterial.mainTextureScale.x, 0);
  }
}
