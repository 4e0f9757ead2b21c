using UnityEngine;

/// <summary>
/// A template object that is deemed visible within a dataset group entry.
/// </summary>
public class GroupObjectTemplate : MonoBehaviour
{
   
}
