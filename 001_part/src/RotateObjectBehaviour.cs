/*
 * Spins the object each frame by speed degrees per second on each axis, in local space.
 */
using UnityEngine;

public class RotateObjectBehaviour : MonoBehaviour {
  public Vector3 speed;
  private Transform this_transform;

  void Start() {
    this_transform = transform;
  }

  void Update() {
    this_transform.Rotate(speed * Time.deltaTime);
  }
}
