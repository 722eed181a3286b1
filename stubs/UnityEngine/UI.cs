// Stand-in for the engine's UI text (UnityEngine.UI.Text) and for TextMesh Pro's 3D text (TMPro). Nothing is
// drawn; the text, colour and alignment are kept. With no font here, TextMeshPro's bounds are those of a
// monospaced text of its font size, placed by its alignment.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { Left = 513, Center = 514, Right = 516 }

    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Left;
        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>The text's box in the object's own space; empty while the text is empty or inactive.</summary>
        public Bounds bounds
        {
            get
            {
                if (string.IsNullOrEmpty(text) || !isActiveAndEnabled) return new Bounds();
                string[] lines = text.Split('\n');
                int longest = 0;
                foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
                float lineHeight = fontSize * 0.1f;
                var size = new Vector3(longest * lineHeight * 0.6f, lines.Length * lineHeight, 0f);
                float side = alignment == TextAlignmentOptions.Left ? 0f : alignment == TextAlignmentOptions.Right ? 1f : 0.5f;
                return new Bounds(new Vector3(size.x * (0.5f - side), 0f, 0f), size);
            }
        }
    }
}
