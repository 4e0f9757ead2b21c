using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

/// <summary>
/// An empty component; it is attached for its presence only.
/// </summary>
public class PushRegister : MonoBehaviour {
}
