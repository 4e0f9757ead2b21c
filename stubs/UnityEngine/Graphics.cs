// Stand-in for UnityEngine's GL, Graphics, GUI, GUILayout, GUILayoutOption, GUIStyle, GUIStyleState, GUISkin, Event, EventType, GUIText and Gizmos (engine stand-in; see README).
using System;

namespace UnityEngine
{
    /// <summary>Immediate-mode drawing: plain, nothing is drawn.</summary>
    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void TexCoord(Vector3 v) { }
    }

    /// <summary>Plain: blits draw nothing into the destination.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    /// <summary>Immediate-mode GUI: plain (OnGUI is never called; nothing is drawn or clicked).</summary>
    public static class GUI
    {
        static GUISkin currentSkin;

        public static GUISkin skin
        {
            get
            {
                if (currentSkin == null) currentSkin = new GUISkin();
                return currentSkin;
            }
            set { currentSkin = value; }
        }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;

        internal GUILayoutOption(string kind, float value)
        {
            this.kind = kind;
            this.value = value;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }

        public static void Space(float pixels) { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { }

        /// <summary>Never clicked.</summary>
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// This copy takes only alignment, wordWrap, fontSize, fontStyle and the eight states,
        /// which are the only settings this stub has; Unity's copy constructor duplicates the whole
        /// style, including font, padding, margins and the other layout settings.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            normal = Copy(other.normal);
            onNormal = Copy(other.onNormal);
            hover = Copy(other.hover);
            onHover = Copy(other.onHover);
            focused = Copy(other.focused);
            onFocused = Copy(other.onFocused);
            active = Copy(other.active);
            onActive = Copy(other.onActive);
        }

        /// <summary>
        /// Each copied state keeps only its text color; Unity's GUIStyleState also carries
        /// background textures, which this stub does not have.
        /// </summary>
        static GUIStyleState Copy(GUIStyleState s)
        {
            return new GUIStyleState { textColor = s.textColor };
        }

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool wordWrap { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
    }

    /// <summary>The GUI event being handled: plain, as OnGUI is never called.</summary>
    public class Event
    {
        public static Event current { get; set; } = new Event();
        public EventType type { get; set; }
    }

    public enum EventType { Repaint = 7 }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle textArea { get; set; } = new GUIStyle();
    }

    /// <summary>Legacy screen text: keeps its text, font and material.</summary>
    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public Material material { get; set; }
    }

    /// <summary>Editor gizmos: plain; color and matrix are kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawMesh(Mesh mesh, Vector3 position) { }
    }
}
