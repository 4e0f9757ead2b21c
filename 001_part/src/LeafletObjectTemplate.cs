using UnityEngine;

/// <summary>
/// A template object that is deemed a leaf entry within a dataset group.
/// </summary>
public class LeafletObjectTemplate : MonoBehaviour
{
}
