using System;
using UnityEngine;

using System.Collections.Generic;

public class SolnonexTouchProcessor
{
  public string Layer = string.Empty;
  HashSet<SolnonexTouchObjectPair> touches = new HashSet<SolnonexTouchObjectPair>();
  HashSet<SolnonexTouchObjectPair> OnceTouchedObjects = new HashSet<SolnonexTouchObjectPair>();

  /// <summary>
  /// Structure for storing touch information
  /// </summary>
  protected struct TouchInformation
  {
    public GameObject TouchedObject;
    public RaycastHit HitInformation;
  }


  public void ProcessTouch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase, Camera camera)
  {
    // Raycasts through the screen point for this one camera only. Other cameras are handled by
    // separate calls from the controller.
    Ray _ray = camera.ScreenPointToRay(position);
    int mask = 1 << LayerMask.NameToLayer(this.Layer);
    // RaycastAll returns hits in no guaranteed order, which is why they are sorted below.
    RaycastHit[] hits = Physics.RaycastAll(_ray, float.MaxValue, mask);

    //store touch information
    TouchInformation[] TouchedElements = new TouchInformation[hits.Length];
    for (int i = 0; i < hits.Length; i++)
    {
      TouchedElements[i].TouchedObject = hits[i].collider.gameObject;
      TouchedElements[i].HitInformation = hits[i];
    }


    //orders touchable objects by depth
    OrderTouchableObjects(ref TouchedElements, camera);
  }




  /// <summary>
  /// Orders the touched objects by depth.
  /// </summary>
  /// <param name="TouchedObjectsList">list of objects to order</param>
  /// <param name="camera">camera rendering the scene</param>
  protected virtual void OrderTouchableObjects(ref TouchInformation[] TouchedObjectsList, Camera camera)
  {
    Transform CameraTransform = camera.transform;
    System.Array.Sort(TouchedObjectsList,
      delegate (TouchInformation go1, TouchInformation go2)
      {
        Transform go1transform = go1.TouchedObject.transform;
        Transform go2transform = go2.TouchedObject.transform;
        //World space position converted into local points whose depth (z) is
        //compared
        if (CameraTransform.InverseTransformPoint(go1transform.position).z <
          CameraTransform.InverseTransformPoint(go2transform.position).z)
          return -1;
        else if (CameraTransform.InverseTransformPoint(go1transform.position).z >
          CameraTransform.InverseTransformPoint(go2transform.position).z)
          return 1;

        return 0;
      }
    );
  }

  /// <summary>
  /// Orders the touched objects by depth.
  /// </summary>
  /// <param name="TouchableObjects">list of objects to order</param>
  /// <param name="camera">camera rendering the scene</param>
  protected virtual void OrderTouchableObjects(ref List<SolnonexTouchableObject> TouchableObjects, Camera camera)
  {
    Transform CameraTransform = camera.transform;
    TouchableObjects.Sort(
      delegate (SolnonexTouchableObject go1, SolnonexTouchableObject go2)
      {
        //World space position converted into local points whose depth (z) is
        //compared
        if (CameraTransform.InverseTransformPoint(go1.transform.position).z <
          CameraTransform.InverseTransformPoint(go2.transform.position).z)
          return -1;
        else if (CameraTransform.InverseTransformPoint(go1.transform.position).z >
          CameraTransform.InverseTransformPoint(go2.transform.position).z)
          return 1;

        return 0;
      }
    );
  }

  /// <summary>
  /// Orders the touched objects by depth.
  /// </summary>
  /// <param name="TouchableObjects">list of objects to order</param>
  /// <param name="camera">camera rendering the scene</param>
  protected virtual void OrderTouchableObjects(ref List<SolnonexTouchObjectPair> TouchableObjects, Camera camera)
  {
    Transform CameraTransform = camera.transform;
    TouchableObjects.Sort(
      delegate (SolnonexTouchObjectPair go1, SolnonexTouchObjectPair go2)
      {
        //World space position converted into local points whose depth (z) is
        //compared
        if (CameraTransform.InverseTransformPoint(go1.TouchableObject.transform.position).z <
          CameraTransform.InverseTransformPoint(go2.TouchableObject.transform.position).z)
          return -1;
        else if (CameraTransform.InverseTransformPoint(go1.TouchableObject.transform.position).z >
          CameraTransform.InverseTransformPoint(go2.TouchableObject.transform.position).z)
          return 1;

        return 0;
      }
    );
  }





  //auxiliar method

  private bool TouchInformationArrayContains(TouchInformation[] ObjectsArray, GameObject target)
  {
    for (int i = 0; i < ObjectsArray.Length; i++)
    {
      if (ObjectsArray[i].TouchedObject == target)
        return true;
    }
    return false;
  }
}
