using UnityEngine;

/// <summary>
/// Marks the puzzle quiz of a master page; BundleCacheManager enables it when the page is shown.
/// </summary>
public class PuzzleQuiz : MonoBehaviour
{
}
