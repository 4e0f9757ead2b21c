/*
 * Shows or hides this master-page object to match the current chapter and location, once at start
 * and again each time the app controller reports a location as opened. It stays visible only when
 * the chapter's master page path equals masterPagePath, and cover or summary locations hide it
 * unless MasterData allows master pages there.
 */
using UnityEngine;
using System.Linq;

public class MasterPageBehaviour : MonoBehaviour {

  public string masterPagePath;
  public Camera mainCamera;

  void Start() {
    UpdateActive(AppController.CurrentLocation);
  }

  void Awake() {
    if (AppController.instance != null) {
      AppController.instance.LocationOpen += OnLocationOpen;
    }
  }

  void OnDestroy() {
    if (AppController.instance != null) {
      AppController.instance.LocationOpen -= OnLocationOpen;
    }
  }

  void OnLocationOpen(object sender, LocationOpenEventArgs e) {
    if (e.State != LocationOpenEventArgs.LocationOpenState.OPENED) {
      return;
    }
    UpdateActive(e.NewLocation);
  }

  void UpdateActive(string location) {

    bool active = true;

    if (AppController.CurrentChapter.data.chapter.masterPage != null &&
       AppController.CurrentChapter.data.chapter.masterPage.masterPagePath == masterPagePath) {
      // The x position comes from the chapter index times VerticalWidth, so chapter 2 with a width
      // of 768 sits at x = 1536; z is the camera's z plus 100.
      transform.localPosition = new Vector3(AppController.CurrentChapter.data.chapter.Index * AppController.VerticalWidth,
          0f, AppController.mainCameraInUse.transform.localPosition.z + 100);
    } else {
      active = false;
    }

    // Only the last path segment counts, compared in lower case: "Lessons/Cover" gives "cover".
    var loc = location.Split('/').Last().ToLower();
    if (!MasterData.ShowMasterPageOnCover) {
      if (loc == "cover" || loc == "summary") {
        active = false;
      }
    }

    gameObject.SetActive(active);
  }

  public void UpdateActive() {
    UpdateActive(AppController.CurrentLocation);
  }
}
