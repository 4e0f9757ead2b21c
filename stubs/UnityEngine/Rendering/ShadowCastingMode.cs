// Stand-in for UnityEngine.Rendering's ShadowCastingMode (engine stand-in; see README).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
