// Stand-in for TextMeshPro (Unity.TextMeshPro), written from what the mod calls. Nothing is
// rendered; GetPreferredValues stands in for font metrics.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }
    public enum FontStyles { Normal, Bold }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TMP_FontAsset : Object { }

    public class TextMeshProUGUI : Graphic
    {
        public string text;
        public TMP_FontAsset font;
        public float fontSize = 36;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;
        public Vector4 margin;

        /// <summary>The size the text would take: as wide as its characters at 0.6 em each, one
        /// line high.</summary>
        public Vector2 GetPreferredValues(string text)
        {
            return new Vector2(text.Length * fontSize * 0.6f, fontSize * 1.2f);
        }
    }
}
