using UnityEngine;

/// <summary>
/// Marks a clickable element of a master page; BundleCacheManager enables it when the page is
/// shown.
/// </summary>
public class ClickElement : MonoBehaviour
{
}
