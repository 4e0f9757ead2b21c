// Stand-in for UnityEngine's Light, Skybox and QualitySettings (engine stand-in; see README).
namespace UnityEngine
{
    /// <summary>Plain: keeps its settings, lights nothing.</summary>
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public int cullingMask { get; set; } = -1;
    }

    /// <summary>Plain: keeps the camera's skybox material.</summary>
    public class Skybox : Behaviour
    {
        public Material material { get; set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
