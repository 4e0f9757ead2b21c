/*
 * Static relay for upload requests. RequestUpload and SetDelegate each pass a component to their
 * event's subscribers and do nothing when none are attached.
 */
using UnityEngine.UI;
using UnityEngine;

public class UploadManager : MonoBehaviour {

  public delegate void UploadEvents( UploadComponent uploadComponent );
  public static event UploadEvents onRequestUploadEvent;
  public static event UploadEvents onRequestDelegateSetupEvent;

  /// <summary>
  /// Runs once before the type is first used, so RequestUpload reaches FileUploader.RequestUpload
  /// by default.
  /// </summary>
  static UploadManager() {
    onRequestUploadEvent += FileUploader.RequestUpload;
  }

  public static void RequestUpload( UploadComponent uploadComponent ) {
    if( onRequestUploadEvent != null ) {
      onRequestUploadEvent( uploadComponent );
    }
  }

  public static void SetDelegate( UploadComponent uploadComponent ) {
    if( onRequestDelegateSetupEvent != null ) {
      onRequestDelegateSetupEvent( uploadComponent );
    }
  }
}
