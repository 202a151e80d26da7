// Stand-in for the Unity engine: Font, FontStyle, TextGenerator (a rough text measure) and TextGenerationSettings.
using System;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public partial class Font : Object
    {
        public Font() { }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public float lineSpacing;
        public float scaleFactor;
        public Vector2 generationExtents;
    }

    public class TextGenerator
    {
        public TextGenerator() { }

        // No glyphs: each character is taken as half the font size wide, wrapped to the extents' width.
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            if (settings.fontSize <= 0 || string.IsNullOrEmpty(str)) return 0f;
            float charWidth = settings.fontSize * 0.5f;
            int perLine = settings.generationExtents.x > 0f ? Math.Max(1, (int)(settings.generationExtents.x / charWidth)) : int.MaxValue;
            int lines = 0;
            foreach (var para in str.Split('\n')) lines += Math.Max(1, (para.Length + perLine - 1) / perLine);
            return lines * settings.fontSize * (settings.lineSpacing > 0f ? settings.lineSpacing : 1f);
        }
    }
}
