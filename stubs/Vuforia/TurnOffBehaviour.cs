// Stand-in for the Vuforia AR engine's TurnOffBehaviour (plain; see README).
using UnityEngine;

namespace Vuforia
{
    /// <summary>Hides a target's own editor mesh in play: removes its MeshRenderer and MeshFilter.</summary>
    public class TurnOffBehaviour : MonoBehaviour
    {
        private void Awake()
        {
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                Destroy(meshRenderer);
            }
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                Destroy(meshFilter);
            }
        }
    }
}
