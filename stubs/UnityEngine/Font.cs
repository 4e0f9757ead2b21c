// Stand-in for UnityEngine's Font (engine stand-in; see README).

namespace UnityEngine
{
    /// <summary>A font: plain (nothing is rasterized).</summary>
    public sealed class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        /// <summary>The material text meshes draw with.</summary>
        public Material material { get; set; }
    }
}
