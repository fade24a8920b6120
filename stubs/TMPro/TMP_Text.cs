// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextAlignmentOptions (TMPro): the text, its alignment and margins, and preferred sizes computed from the text. Plain stand-in, not the product; no fonts or meshes: every character advances half the font size, a tab goes to the next stop every four characters, a line is 1.2 font sizes high, rich-text tags take no room and words wrap at the rectangle's width.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        TopRight = 260
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutSource
    {
        const float CharacterAdvance = 0.5f;
        const float LineHeight = 1.2f;
        const int TabStop = 4;
        static readonly Regex RichTextTag = new Regex("<[^<>]*>");

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected Vector4 m_margin;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public virtual Vector4 margin
        {
            get => m_margin;
            set => m_margin = value;
        }

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;

        /// <summary>Rebuilds the text mesh in TextMeshPro; the stand-in has no mesh, so nothing to do.</summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        /// <summary>The width of the longest line, unwrapped, plus the left and right margins.</summary>
        public virtual float preferredWidth
        {
            get
            {
                var paragraphs = Paragraphs();
                return (paragraphs.Length == 0 ? 0f : paragraphs.Max(Advance)) + m_margin.x + m_margin.z;
            }
        }

        /// <summary>The lines' height, wrapped at the rectangle's width less the margins when word wrapping is on, plus the top and bottom margins.</summary>
        public virtual float preferredHeight
        {
            get
            {
                float wrapWidth = float.PositiveInfinity;
                if (m_enableWordWrapping && rectTransform != null)
                {
                    float marginWidth = rectTransform.rect.width - m_margin.x - m_margin.z;
                    if (marginWidth != 0)
                    {
                        wrapWidth = marginWidth;
                    }
                }
                int lines = Paragraphs().Sum(paragraph => LineCount(paragraph, wrapWidth));
                return lines * m_fontSize * LineHeight + m_margin.y + m_margin.w;
            }
        }

        float ILayoutSource.GetPreferredSize(int axis) => axis == 0 ? preferredWidth : preferredHeight;

        string[] Paragraphs()
        {
            var visible = RichTextTag.Replace(m_text ?? string.Empty, string.Empty).Replace("\r", string.Empty);
            return visible.Length == 0 ? Array.Empty<string>() : visible.Split('\n');
        }

        float Advance(string line)
        {
            float advance = m_fontSize * CharacterAdvance;
            float stop = advance * TabStop;
            float x = 0f;
            foreach (char c in line)
            {
                x = c == '\t' ? ((float)Math.Floor(x / stop) + 1) * stop : x + advance;
            }
            return x;
        }

        int LineCount(string paragraph, float wrapWidth)
        {
            if (Advance(paragraph) <= wrapWidth)
            {
                return 1;
            }
            int lines = 1;
            var line = string.Empty;
            foreach (var word in paragraph.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (Advance(candidate) <= wrapWidth)
                {
                    line = candidate;
                    continue;
                }
                if (line.Length > 0)
                {
                    lines++;
                    candidate = word;
                }
                line = string.Empty;
                foreach (char c in candidate)
                {
                    if (line.Length > 0 && Advance(line + c) > wrapWidth)
                    {
                        lines++;
                        line = string.Empty;
                    }
                    line += c;
                }
            }
            return lines;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
