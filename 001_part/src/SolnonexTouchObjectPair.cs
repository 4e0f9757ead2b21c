/*
 * Pairs a finger id with a touched GameObject; equality needs both to match, while the hash uses
 * only the finger id, so pairs for one finger share a hash value.
 */
using UnityEngine;


public struct SolnonexTouchObjectPair
{
  public int fingerId;
  public GameObject TouchableObject;

  public SolnonexTouchObjectPair(int fingerId, GameObject TouchableObject)
  {
    this.fingerId = fingerId;
    this.TouchableObject = TouchableObject;
  }


  public override int GetHashCode()
  {
    return this.fingerId.GetHashCode();
  }

  public override bool Equals (object obj)
  {
    return
      fingerId == ((SolnonexTouchObjectPair)obj).fingerId &&
      TouchableObject == ((SolnonexTouchObjectPair)obj).TouchableObject;
  }
}
