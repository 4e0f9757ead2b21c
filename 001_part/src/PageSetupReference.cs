/*
 * Collects scene references for the camera, chapter roots, page templates and loading screens, and
 * resizes them to a new page size. ApplyPageSettings scales the backgrounds to the page or
 * side-page size, sets the camera's orthographic size and the mask clip rectangles, and moves the
 * summary root one page below the origin. ApplyPreferenceSettings writes the background colour to
 * the camera and to MasterData, and stores the letterbox choice in MasterData.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageSetupReference : MonoBehaviour {
  public Transform cameraRootBackground;
  public Camera cameraRootMainCamera;
  public Transform chapterRootCover;
  public Transform chapterRootSummary;
  public MaskWindow chapterRootSummaryMask;
  public PageMaxBoundMask defaultHPageTemplate;
  public Transform defaultHPageTemplateBackground;
  public Transform defaultPageTemplateBackground;
  public PageMaxBoundMask defaultPageTemplate;
  public Transform loadingPageTemplateBackground;
  public Transform screenshotPageTemplateBackground;
  public BundleCacheManager bundleCacheManager;
  public CanvasScaler uiSplashScreenCanvasScaler;
  public Material telaCarregando;
  public Material loadingPageMaterial;
  public Texture splashscreen;
  public Texture loadingScreen;
  public Texture tela_carregando;

  public void ApplyPageSettings(Vector2 newPageSize, Vector2 newSidePageSize) {
    Vector3 newBGScale = newPageSize;
    newBGScale.z = 1;

    Vector3 newSidePageSizeFixed = newSidePageSize;
    newBGScale.z = 1;

    cameraRootBackground.localScale = newBGScale;
    uiSplashScreenCanvasScaler.referenceResolution = newBGScale;

    // An orthographic size is half the visible height, so a 1024-high page gives 512 and fills the
    // view vertically.
    cameraRootMainCamera.orthographicSize = newPageSize.y / 2f;

    // The summary sits directly below the cover: with a 1024-high page its root goes to y = -1024.
    chapterRootSummary.position = new Vector3(0,
        -1f * newPageSize.y,
        0);

    chapterRootSummaryMask.clipRange = new Rect(0, 0, newPageSize.x, newPageSize.y);

    // Only the first direct child named Background is scaled; deeper descendants are not searched.
    foreach (Transform t in chapterRootCover) {
      if (t.name == "Background") {
        t.localScale = newBGScale;
        break;
      }
    }

    foreach (Transform t in chapterRootSummary) {
      if (t.name == "Background") {
        t.localScale = newBGScale;
        break;
      }
    }

    defaultHPageTemplate.clipRange = new Rect(0, 0, newSidePageSize.x, newSidePageSize.y);
    defaultHPageTemplateBackground.localScale = newSidePageSize;
    defaultPageTemplateBackground.localScale = newBGScale;
    defaultPageTemplate.clipRange = new Rect(0, 0, newPageSize.x, newPageSize.y);

    loadingPageTemplateBackground.localScale = newBGScale;
    screenshotPageTemplateBackground.localScale = newBGScale;
  }

  public void ApplyPreferenceSettings(Color cameraBackgroundColor, bool _useLetterBox) {
    cameraRootMainCamera.backgroundColor = cameraBackgroundColor;
    MasterData.BackgroundColor = cameraBackgroundColor;
    MasterData.LetterBox = _useLetterBox;
  }
}
