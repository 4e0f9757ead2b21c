// Stand-in for UnityEngine's Font (engine stand-in; see README).

namespace UnityEngine
{
    /// <summary>A font: plain (nothing is rasterized). Like every Unity font it has a material.</summary>
    public sealed class Font : Object
    {
        private Material m_Material;

        public Font(string name)
        {
            this.name = name;
        }

        /// <summary>The material text meshes draw with (a "GUI/Text Shader" material unless set).</summary>
        public Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(Shader.Find("GUI/Text Shader"));
                    m_Material.name = "Font Material";
                }
                return m_Material;
            }
            set { m_Material = value; }
        }
    }
}
