using UnityEngine;

/// <summary>
/// Auxiliar structure used to indicate the touched point
/// </summary>
public struct SolnonexTouchMoved
{
  public Vector2 DeltaPosition;
  public Vector2 AbsolutePosition;

  /// <summary>
  /// The delta comes first and the absolute position second, the reverse of the field order callers
  /// may expect.
  /// </summary>
  public SolnonexTouchMoved(Vector2 DeltaPosition, Vector2 AbsolutePosition)
  {
    this.DeltaPosition = DeltaPosition;
    this.AbsolutePosition = AbsolutePosition;
  }
}
