/*
 * Sends an idle app to a ScreenSaver scene and back. Outside that scene, once the timer is
 * running, it counts the time since a mouse button was last held; after runningTimeout seconds it
 * clears the location, frees the lesson caches, closes any lightbox and loads ScreenSaver. Inside
 * that scene a mouse button opens openLocation, or the controller's own location, and restarts the
 * timer.
 */
using UnityEngine;
using System.Collections;

public class ScreenSaver : MonoBehaviour {
  private static ScreenSaver _instance;

  /// <summary>
  /// Finds the first ScreenSaver in the scene on first use and caches it; the result is null if
  /// there is none.
  /// </summary>
  public static ScreenSaver instance {
    get {
      if (_instance == null) {
        _instance = FindObjectOfType(typeof(ScreenSaver)) as ScreenSaver;
      }
      return _instance;
    }
  }

  public float timeoutInSeconds = 120;
  public float videoTimeoutInSeconds = 600;

  public string openLocation;
  public bool runTimmerOnStart;
  bool running;
  float runningTime;
  float runningTimeout;
  /// <summary>
  /// The flag starts false and is set false again after a click in the ScreenSaver scene; Update
  /// does nothing while it is false, until a scene other than ScreenSaver or Loader turns it back
  /// on.
  /// </summary>
  bool @continue;

  IEnumerator Start() {

    // Waits frame by frame until the app controller reports that it has started.
    while (!AppController.instance.appControllerStarted) {
      yield return new WaitForEndOfFrame();
    }

    if (!MasterData.ScreenSaverEnabled || Application.isMobilePlatform) {
      UnifyDebugger.Log("ScreenSaver disabled or running MobilePlatform; destroying.");
      Destroy(this);
      yield break;
    }

    runningTime = 0;
    runningTimeout = timeoutInSeconds;

    if (runTimmerOnStart)
      StartTimmer();

    @continue = true;
  }



  void Update() {

    if (!@continue && Application.loadedLevelName != "ScreenSaver" &&
        Application.loadedLevelName != "Loader")
      @continue = true;

    if (!@continue)
      return;

    if (Application.loadedLevelName == "ScreenSaver") {
      if (Input.GetMouseButton(0) ||
          Input.GetMouseButton(1) ||
          Input.GetMouseButton(2)) {

        if (!string.IsNullOrEmpty(openLocation)) {
          AppController.instance.OpenLocation(openLocation);
          StartTimmer();
        } else if (!string.IsNullOrEmpty(AppController.instance.m_OpenLocation)) {  // May be null while first ScreenSaver is preloading, increase safety
          UnifyDebugger.LogError("ScreenSaver open location URL is null or empty; using AppController's");
          AppController.instance.OpenLocation(AppController.instance.m_OpenLocation);
          StartTimmer();
        } else {
          UnifyDebugger.LogError("ScreenSaver open location URL is null or empty");
        }

        @continue = false;
      }
    } else {
      if (running) {
        runningTime += Time.deltaTime;

        // The active limit is 120 s by default and 600 s while a video is open, going by the field
        // initializers.
        if (runningTime >= runningTimeout) {
          ResetTimmer(true);
          AppController.instance.ClearCurrentLocation();
          BundleCacheManager.instance.FreeLessonsCache(true);

          // close any open lightbox
          Application.ExternalEval("closeLightbox()");

          Application.LoadLevel("ScreenSaver");
          UnifyDebugger.Log("Opening screensaver with link to " + openLocation);
        }
      }

      if (Input.GetMouseButton(0) ||
          Input.GetMouseButton(1) ||
          Input.GetMouseButton(2)) {

        // Any held mouse button restarts the idle count from zero without stopping the timer.
        ResetTimmer();
      }
    }
  }

  public void StartTimmer() {
    running = true;
  }

  public void StopTimmer() {
    running = false;
  }

  public void ResetTimmer(bool stop = false) {
    if (stop) {
      StopTimmer();
    }
    runningTime = 0;
  }

  public void OnVideoOpen() {
    runningTimeout = videoTimeoutInSeconds;
    ResetTimmer(false);
    UnifyDebugger.Log("OnVideoOpen timeout: " + runningTimeout);
  }

  public void OnVideoClose() {
    runningTimeout = timeoutInSeconds;
    ResetTimmer(false);
    UnifyDebugger.Log("OnVideoClose timeout: " + runningTimeout);
  }
}
