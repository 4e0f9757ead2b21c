/*
 * Provides one shared VuforiaInterface that lazily finds or creates the Vuforia scene object it
 * manages. Static delegate fields pass component initialization, status-change and destroy
 * notifications to subscribers through the Trigger methods. In the editor, the instance property
 * searches loaded objects or builds a new one. There, vuforiaGameObject first reuses the object of
 * an existing WebCamSelectorBase and only then instantiates the prefab and calls Setup on its
 * selector. In a player, only an instance registered by Awake is returned, and Awake keeps the
 * first instance and destroys later duplicates.
 */
using System.Linq;
using UnityEngine;

public class VuforiaInterface : MonoBehaviour {

    public delegate void StaticVuforiaEvent(VuforiaComponent vuforiaComponent);
    public delegate void StaticVuforiaStatusEvent(bool status, VuforiaComponent vuforiaComponent);

    /// <summary>
    /// These are public delegate fields rather than events, so any code can assign one and replace
    /// all subscribers, or clear it.
    /// </summary>
    public static StaticVuforiaEvent onVuforiaInitializeEvent;
    public static StaticVuforiaStatusEvent onVuforiaStatusChangedEvent;
    public static StaticVuforiaEvent onDestroyEvent;

    /// <summary>
    /// Set by Awake or, in the editor, by the instance getter.
    /// </summary>
    private static VuforiaInterface _instance;

    public GameObject vuforiaGameObjectPrefab;

    private WebCamSelectorBase _webCamSelectorBase;
    private GameObject _vuforiaGameObject;

    public static VuforiaInterface instance {
        get {
            if (_instance == null) {
                if (Application.isEditor) {
                    // FindObjectsOfTypeAll also returns inactive objects and assets; the first one
                    // with a prefab assigned is chosen.
                    VuforiaInterface[] temp = Resources.FindObjectsOfTypeAll<VuforiaInterface>();
                    _instance = temp.FirstOrDefault(x => x.vuforiaGameObjectPrefab != null);
                    if (_instance == null) {
                        // The fallback instance has no prefab, so vuforiaGameObject on it logs an
                        // error unless an existing selector is found.
                        GameObject newEditorVuforiaInstance = new GameObject("VuforiaInterface");
                        _instance = newEditorVuforiaInstance.AddComponent<VuforiaInterface>();
                    }
                } else {
                    // In a player, reading this before any Awake has run logs an error and returns
                    // null.
                    UnifyDebugger.LogError("Vuforia interface missing.");
                }
            }
            return _instance;
        }
    }

    public static void TriggerComponentInitializationEvent(VuforiaComponent targetComponent) {
        // The null check keeps the trigger from throwing when nobody has subscribed.
        if (onVuforiaInitializeEvent != null)
            onVuforiaInitializeEvent(targetComponent);
    }

    public static void TriggerComponentStatusChangeEvent(bool status, VuforiaComponent targetComponent) {
        if (onVuforiaStatusChangedEvent != null)
            onVuforiaStatusChangedEvent(status, targetComponent);
    }

    public static void TriggerOnDestroyComponentEvent(VuforiaComponent targetDestroyed) {
        if (onDestroyEvent != null)
            onDestroyEvent(targetDestroyed);
    }

    public WebCamSelectorBase webCamSelectorBase {
        get {
            // Misuse is only logged; the field is still returned and may be null.
            if (!Application.isEditor) {
                UnifyDebugger.LogError("WebCamSelectorBase should never be requested in runtime.");
            }

            // Reading vuforiaGameObject runs its lazy lookup or instantiation first, which may set
            // _webCamSelectorBase before the second check.
            if (vuforiaGameObject == null || _webCamSelectorBase == null) {
                UnifyDebugger.LogWarning("WebCamSelectorBase not instantiated.");
            }
            return _webCamSelectorBase;
        }
    }

    public GameObject vuforiaGameObject {
        get {
            if(_vuforiaGameObject == null) {
                if (Application.isEditor) {
                    // In the editor, an object that already has a configured selector is reused,
                    // so no second copy is instantiated.
                    _vuforiaGameObject = FindVuforiaObjectInEditor();
                }

                if (_vuforiaGameObject == null) {
                    if (vuforiaGameObjectPrefab != null) {
                        // Instantiated once and cached; if it is destroyed, Unity's == null
                        // reports true and the next read creates a new one.
                        _vuforiaGameObject = Instantiate(vuforiaGameObjectPrefab);
                        if (Application.isEditor) {
                            // Passing true includes inactive children; only the first selector
                            // found is set up and kept.
                            WebCamSelectorBase component = _vuforiaGameObject.GetComponentsInChildren<WebCamSelectorBase>(true).FirstOrDefault();
                            if (component != null) {
                                // Setup runs only for freshly instantiated objects, not for
                                // objects found by FindVuforiaObjectInEditor.
                                component.Setup();
                                _webCamSelectorBase = component;
                            }    
                        }
                    }
                    else {
                        UnifyDebugger.LogError("Vuforia Object prefab missing.");
                    }
                }
            }
            return _vuforiaGameObject;
        }
    }

    public GameObject FindVuforiaObjectInEditor() {
        // The cached selector wins; otherwise the first loaded selector whose deviceId is not -1
        // is cached and used. Selectors still at the base default of -1 are skipped.
        if(_webCamSelectorBase != null) {
            return _webCamSelectorBase.gameObject;
        }

        WebCamSelectorBase[] temp = Resources.FindObjectsOfTypeAll<WebCamSelectorBase>();
        WebCamSelectorBase newWebCamSelector = temp.FirstOrDefault(x => x.deviceId != -1);
        if(newWebCamSelector != null) {
            _webCamSelectorBase = newWebCamSelector;
            return newWebCamSelector.gameObject;
        }
        return null;
    }

    private void Awake() {
        // If the editor getter already made an instance, a scene instance that wakes later is
        // destroyed along with its whole GameObject and the other components on it.
        if (_instance != null && _instance != this) {
            UnifyDebugger.LogError("VuforiaInterface duplicated.");
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }
}
