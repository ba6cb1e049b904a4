// Stand-in for Unity's UnityEngine assembly, which only runs inside the engine. It holds just the
// members that RTL_2 calls, so the library builds and runs outside Unity. GUIStyle lays text out
// as a plain monospace font; it is not Unity's text layout.

namespace UnityEngine
{
    /// <summary>
    /// Stand-in for a Unity font asset.
    /// </summary>
    public class Font
    {
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; set; }

        public float y { get; set; }

        public float width { get; set; }

        public float height { get; set; }
    }

    public struct Vector2
    {
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float x { get; set; }

        public float y { get; set; }
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public Font font { get; set; }

        public bool wordWrap { get; set; }

        /// <summary>
        /// Returns the position of the cursor in front of the character at index, laying the text
        /// out monospace: each character fontSize / 2 wide and each line fontSize high. With
        /// wordWrap, a word that would pass the rect's width starts the next line.
        /// </summary>
        public Vector2 GetCursorPixelPosition(Rect position, GUIContent content, int cursorStringIndex)
        {
            string text = content.text ?? "";
            int size = fontSize > 0 ? fontSize : 13;
            float charWidth = size / 2f;
            float x = 0f;
            float y = 0f;
            for (int i = 0; i <= cursorStringIndex && i < text.Length; i++)
            {
                char c = text[i];
                bool wordStart = c != ' ' && c != '\n' && (i == 0 || text[i - 1] == ' ' || text[i - 1] == '\n');
                if (wordWrap && wordStart && x > 0f)
                {
                    int end = i;
                    while (end < text.Length && text[end] != ' ' && text[end] != '\n')
                        end++;

                    if (x + (end - i) * charWidth > position.width)
                    {
                        x = 0f;
                        y += size;
                    }
                }

                if (i == cursorStringIndex)
                    break;

                if (c == '\n')
                {
                    x = 0f;
                    y += size;
                }
                else
                {
                    x += charWidth;
                }
            }

            return new Vector2(position.x + x, position.y + y);
        }
    }
}
