// Stand-in for TextMeshPro (TMPro), not the real library: a text component that keeps what is set;
// the screen printer shows its text with the rich-text tags taken out.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        MidlineLeft,
        MidlineRight,
        Center,
        BottomRight
    }

    public enum FontStyles
    {
        Normal,
        Bold
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; }

        public float fontSizeMax { get; set; }

        public bool enableAutoSizing { get; set; }

        public bool enableWordWrapping { get; set; }

        public float characterSpacing { get; set; }

        public float outlineWidth { get; set; }

        public Color32 outlineColor { get; set; }

        public TextAlignmentOptions alignment { get; set; }

        public FontStyles fontStyle { get; set; }

        public TextOverflowModes overflowMode { get; set; }

        public bool richText { get; set; } = true;

        internal override string Content => "\"" + (richText ? Regex.Replace(text, "<[^>]*>", "") : text) + "\"";
    }
}
