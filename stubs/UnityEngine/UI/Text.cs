// Stand-in for UnityEngine.UI's Text (engine stand-in; see README).
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    // Keeps the text and its settings; nothing is drawn. preferredHeight is estimated from the text,
    // the font size, the line spacing and (when wrapping) the width of the rect.
    public class Text : Graphic
    {
        // Rough glyph metrics of a proportional font, in units of the font size.
        private const float CharWidthFactor = 0.5f;
        private const float LineHeightFactor = 1.15f;

        private static readonly Regex s_RichTextTag =
            new Regex(@"</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        [SerializeField] private string m_Text = string.Empty;
        /// <summary>
        /// Unity measures text with the assigned font's glyphs and the chosen style. Here the font
        /// and fontStyle are never read: every character counts as half the font size wide, so
        /// changing either leaves the estimate as it was.
        /// </summary>
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private bool m_RichText = true;
        /// <summary>
        /// In Unity, best fit lets the text generator pick a size between resizeTextMinSize and
        /// resizeTextMaxSize to fit the rect. Here the flag and both limits are only stored, and
        /// the estimate always uses fontSize.
        /// </summary>
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { m_LineSpacing = value; }
        }

        public bool supportRichText
        {
            get { return m_RichText; }
            set { m_RichText = value; }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; }
        }

        public int resizeTextMinSize
        {
            get { return m_MinSize; }
            set { m_MinSize = value; }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { m_MaxSize = value; }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set { m_HorizontalOverflow = value; }
        }

        public VerticalWrapMode verticalOverflow
        {
            get { return m_VerticalOverflow; }
            set { m_VerticalOverflow = value; }
        }

        public virtual float preferredHeight
        {
            get { return GetLayoutPreferred(1); }
        }

        // Estimated size of the laid-out text along an axis (0 = width, 1 = height).
        internal float GetLayoutPreferred(int axis)
        {
            string s = m_RichText ? s_RichTextTag.Replace(m_Text, string.Empty) : m_Text;
            if (string.IsNullOrEmpty(s))
                return 0f;
            float charWidth = m_FontSize * CharWidthFactor;
            string[] paragraphs = s.Replace("\r\n", "\n").Split('\n');
            if (axis == 0)
            {
                int longest = 0;
                foreach (string p in paragraphs)
                    longest = Mathf.Max(longest, p.Length);
                return longest * charWidth;
            }
            float wrapWidth = 0f;
            if (m_HorizontalOverflow == HorizontalWrapMode.Wrap)
            {
                RectTransform rt = rectTransform;
                if (rt != null)
                    wrapWidth = rt.rect.width;
            }
            int lines = 0;
            foreach (string p in paragraphs)
                lines += CountWrappedLines(p, charWidth, wrapWidth);
            float lineHeight = m_FontSize * LineHeightFactor;
            return lineHeight + (lines - 1) * lineHeight * m_LineSpacing;
        }

        // Greedy word wrap with a fixed glyph width; a word longer than a line is broken.
        private static int CountWrappedLines(string paragraph, float charWidth, float wrapWidth)
        {
            if (wrapWidth <= 0f || charWidth <= 0f)
                return 1;
            int perLine = Mathf.Max(1, (int)(wrapWidth / charWidth));
            int lines = 1;
            int used = 0;
            foreach (string word in paragraph.Split(' '))
            {
                int len = word.Length;
                int needed = used == 0 ? len : used + 1 + len;
                if (needed <= perLine)
                {
                    used = needed;
                    continue;
                }
                if (used > 0)
                    lines++;
                while (len > perLine)
                {
                    lines++;
                    len -= perLine;
                }
                used = len;
            }
            return lines;
        }
    }
}
