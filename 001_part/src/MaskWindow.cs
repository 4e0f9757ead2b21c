using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pushes its clip rectangle to registered MaskedBehaviours each time it changes. As a max bound it
/// sets clipBound instead of clipRange and softness.
/// </summary>
[ExecuteInEditMode]
public class MaskWindow : MonoBehaviour {
  Rect mClipRange = new Rect();
  /// <summary>
  /// Whether this is the maximum bounds or boundary for mask
  /// </summary>
  public bool isMaxBound = false;

  /// <summary>
  /// Screen boundaries; clipped if outside without the scroll rect exceeding these measures.
  /// </summary>
  public Rect clipRange = new Rect();

  /// <summary>
  /// Screen softness for masked scrolling areas
  /// </summary>
  public Vector2 clipSoftness;
  /// <summary>
  /// Starts at (20,20) while clipSoftness defaults to zero, so the first LateUpdate sees a
  /// difference and pushes values.
  /// </summary>
  Vector2 mClipSoftness = new Vector2(20.0f, 20.0f);
  private Vector2 mScreenSize = Vector2.one;

  List<MaskedBehaviour> m_MaskedList;

  protected virtual void Awake() {
    m_MaskedList = new List<MaskedBehaviour>();
  }

  /// <summary>
  /// A max bound collects every MaskedBehaviour below it, inactive ones included, and becomes their
  /// maxBound.
  /// </summary>
  void Start() {
    // If this line is a bounds, then the components are collected from the children here.
    if (isMaxBound && m_MaskedList != null) {
      // Clipbounds referenced by Maxbound
      var maskss = GetComponentsInChildren<MaskedBehaviour>(true);
      foreach (var child in maskss) {
        m_MaskedList.Add(child);
        child.maxBound = this;
      }
    }
  }

  public void AddMasked(MaskedBehaviour obj) {
    // In play mode a max bound refuses AddMasked; its list comes only from Start.
    if (isMaxBound && !(Application.isEditor && !Application.isPlaying)) {
      return;
    }

    if (m_MaskedList != null) {
      m_MaskedList.Add(obj);
    }
  }

  public void RemoveMasked(MaskedBehaviour obj) {
    if (m_MaskedList != null) {
      m_MaskedList.Remove(obj);
    }
  }

  void OnEnable() {
    UpdateShader();
  }

  void OnDisable() {
    UpdateShader();
  }

  /// <summary>
  /// Runs in LateUpdate, after masked objects have handled their own Update.
  /// </summary>
  void LateUpdate() {
    if (transform.hasChanged || clipRange != mClipRange || clipSoftness != mClipSoftness) {
      mClipRange = clipRange;
      mClipSoftness = clipSoftness;
      UpdateShader();
      transform.hasChanged = false;
    }
  }

  // ClipRange information is spoofed, minimal(because it is a nightmare), MaskWindow adjustments
  public Vector4 ProcessRange() {
    // Gives the world centre plus half extents. Example: width 400 and lossyScale.x 0.5 give z =
    // 100. A zero width falls back to half the screen width.
    Vector4 newRange = transform.TransformPoint(new Vector2(mClipRange.x, mClipRange.y));
    newRange.z = mClipRange.width * 0.5f * transform.lossyScale.x;
    newRange.w = mClipRange.height * 0.5f * transform.lossyScale.y;

    // Full size UI uses Screen width, otherwise no editing
    if (newRange.z == 0) {
      newRange.z = mScreenSize.x * 0.5f;
    }
    if (newRange.w == 0) {
      newRange.w = mScreenSize.y * 0.5f;
    }

    return newRange;
  }

  //判断当前masked对象是否在当前遮罩范围内
  public bool isPointInMask(Vector2 worldpoint) {
    // Rect.Contains measures from the corner, so the point is shifted by half the size to test a
    // window centred on (x,y). Width 100: local -50 becomes 0 (inside), local 60 becomes 110
    // (outside).
    Vector2 localpoint = transform.InverseTransformPoint(worldpoint);
    Rect r = new Rect(mClipRange);

    if (r.width == 0) {
      r.width = mScreenSize.x;
    }

    if (r.height == 0) {
      r.height = mScreenSize.y;
    }

    localpoint.x = localpoint.x + r.width * 0.5f;
    localpoint.y = localpoint.y + r.height * 0.5f;

    return r.Contains(localpoint);
  }

  /// <summary>
  /// Update the object's shader to reflect the change. Called from OnEnable, OnDisable, LateUpdate and ForceRefresh.
  /// </summary>
  void UpdateShader() {
    // Screen size is re-read on each update so the zero-size fallbacks follow the current
    // resolution.
    mScreenSize = new Vector2(Screen.width, Screen.height);

    // Avoid loop for deactivaded MaskWindow / And then, Activate.
    if (m_MaskedList == null) {
      return;
    }

    Vector4 newRange = ProcessRange();

    //update every masked
    foreach (MaskedBehaviour masked in m_MaskedList) {
      // Destroyed entries are skipped but left in the list.
      if (masked == null) {
        // Do not clear ... it causes problems
        continue;
      }

      // A disabled window turns masking off on every registered object; OnDisable relies on this.
      if (enabled) {
        if (isMaxBound) {
          //set clip bound
          masked.clipBound = newRange;
        } else {
          //set clip range
          masked.clipSoftness = mClipSoftness;
          masked.clipRange = newRange;
        }
        //enable clip mask
        masked.EnableMask();
      } else {
        masked.DisableMask();
      }
    }
  }

  void OnDrawGizmos() {//Draws mask boundaries in the editor
    if (Application.isEditor && enabled) {
      Vector2 ss = new Vector2(mClipRange.width, mClipRange.height);

      if (ss.x == 0) {
        ss.x = mScreenSize.x;
      }
      if (ss.y == 0) {
        ss.y = mScreenSize.y;
      }

      Gizmos.matrix = transform.localToWorldMatrix;
      Gizmos.color = Color.magenta;
      Gizmos.DrawWireCube(new Vector2(mClipRange.x, mClipRange.y), ss);
    }
  }

  /// <summary>
  /// Forces the refresh of Masked objects
  /// </summary>
  public void ForceRefresh() {
    UpdateShader();
  }
}
