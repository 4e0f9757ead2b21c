// Stand-in for UnityEngine's Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, LineRenderer, TextMesh and TextAlignment (engine stand-in; see README).
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Renderers draw nothing; they keep their materials and settings and report real bounds
    /// (the MeshFilter's or skinned mesh's bounds, a TextMesh's estimated text box, a line's
    /// points, else a unit box, through the Transform). As in Unity, reading material(s) gives
    /// this renderer its own copy of a shared material the first time.
    /// </summary>
    public class Renderer : Component
    {
        // Which renderer owns a material copy made by `material`/`materials`. Kept outside the
        // instance so that a cloned renderer does not think it owns its original's copies.
        static readonly ConditionalWeakTable<Material, Renderer> instanceOwners = new ConditionalWeakTable<Material, Renderer>();

        // Replaced, never written into, so clones that share the array stay independent.
        Material[] mats = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool useLightProbes { get; set; } = true;

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set
            {
                Material[] copy = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
                copy[0] = value;
                mats = copy;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material material
        {
            get
            {
                if (mats.Length == 0 || mats[0] == null) return null;
                Material m = OwnCopy(mats[0]);
                if (!ReferenceEquals(m, mats[0])) sharedMaterial = m;
                return m;
            }
            set
            {
                if (value != null) instanceOwners.AddOrUpdate(value, this);
                sharedMaterial = value;
            }
        }

        public Material[] materials
        {
            get
            {
                Material[] copy = (Material[])mats.Clone();
                bool changed = false;
                for (int i = 0; i < copy.Length; i++)
                {
                    if (copy[i] == null) continue;
                    Material m = OwnCopy(copy[i]);
                    if (!ReferenceEquals(m, copy[i]))
                    {
                        copy[i] = m;
                        changed = true;
                    }
                }
                if (changed) mats = copy;
                return (Material[])copy.Clone();
            }
            set
            {
                if (value != null)
                {
                    foreach (Material m in value)
                        if (m != null) instanceOwners.AddOrUpdate(m, this);
                }
                sharedMaterials = value;
            }
        }

        Material OwnCopy(Material m)
        {
            Renderer owner;
            if (instanceOwners.TryGetValue(m, out owner) && ReferenceEquals(owner, this)) return m;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            instanceOwners.AddOrUpdate(copy, this);
            return copy;
        }

        /// <summary>World-space box around what the renderer would draw.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                return Collider.TransformBox(transform, local.center, local.size);
            }
        }

        internal virtual Bounds LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null) return filter.sharedMesh.bounds;
            TextMesh text = GetComponent<TextMesh>();
            if (text != null) return text.EstimatedBounds();
            return new Bounds(Vector3.zero, Vector3.one);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        internal override Bounds LocalBounds()
        {
            if (sharedMesh != null) return sharedMesh.bounds;
            return base.LocalBounds();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>The filter's mesh (plain: the shared mesh itself, not a per-object copy).</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh();
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    /// <summary>Keeps its points, widths and colours; draws nothing.</summary>
    public class LineRenderer : Renderer
    {
        // Replaced, never written into (see Renderer.mats).
        Vector3[] positions = new Vector3[0];

        float startWidth = 1f, endWidth = 1f;
        Color startColor = Color.white, endColor = Color.white;

        public bool useWorldSpace { get; set; } = true;

        public void SetVertexCount(int count)
        {
            Vector3[] copy = new Vector3[Math.Max(0, count)];
            Array.Copy(positions, copy, Math.Min(positions.Length, copy.Length));
            positions = copy;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
                throw new IndexOutOfRangeException("LineRenderer.SetPosition index out of bounds");
            Vector3[] copy = (Vector3[])positions.Clone();
            copy[index] = position;
            positions = copy;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        internal override Bounds LocalBounds()
        {
            if (positions.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            foreach (Vector3 p in positions)
            {
                Vector3 lp = useWorldSpace ? transform.InverseTransformPoint(p) : p;
                min = Vector3.Min(min, lp);
                max = Vector3.Max(max, lp);
            }
            float w = Math.Max(startWidth, endWidth);
            return new Bounds((min + max) * 0.5f, max - min + new Vector3(w, w, w));
        }
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    /// <summary>3D text: keeps its settings; its renderer's bounds come from an estimate of the text size.</summary>
    public class TextMesh : Component
    {
        string content = "";

        public string text
        {
            get { return content; }
            set { content = value ?? ""; }
        }

        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public float lineSpacing { get; set; } = 1f;
        public float characterSize { get; set; } = 1f;

        /// <summary>
        /// Local box of the text: a line is characterSize * fontSize / 10 high (fontSize 0 counts
        /// as 10), an average character is about half a line wide, placed by the anchor.
        /// </summary>
        internal Bounds EstimatedBounds()
        {
            string[] lines = content.Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.TrimEnd('\r').Length);
            float lineHeight = characterSize * (fontSize > 0 ? fontSize : 10) * 0.1f;
            float width = longest * lineHeight * 0.5f;
            float height = lineHeight * (1f + (lines.Length - 1) * lineSpacing);

            string a = anchor.ToString();
            float x = a.EndsWith("Left") ? width * 0.5f : a.EndsWith("Right") ? -width * 0.5f : 0f;
            float y = a.StartsWith("Upper") ? -height * 0.5f : a.StartsWith("Lower") ? height * 0.5f : 0f;
            return new Bounds(new Vector3(x, y, 0f), new Vector3(width, height, 0f));
        }
    }
}
