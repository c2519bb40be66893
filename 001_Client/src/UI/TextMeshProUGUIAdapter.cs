/*
 * Wraps the TextMeshProUGUI on the same GameObject behind ITextMeshProUGUIAdapter, so callers set
 * text, color, margin, size and style through plain types. Awake caches the component and every
 * member forwards to it, so the object needs that component and the adapter cannot be used before
 * Awake runs. TextMeshFontStyles gives named bit flags for the int FontStyles property.
 */
using TMPro;
using UnityEngine;

namespace Client.UI {
    public interface ITextMeshProUGUIAdapter {
        bool Enabled { get; set; }
        GameObject GameObject { get; }
        RectTransform RectTransform { get; }
        string Text { get; set; }
        TextAlignment Alignment { set; }
        Color Color { get; set; }
        Vector4 Margin { get; set; }
        int FontStyles { get; set; }
        Vector2 GetSize();
        float FontSize { get; set; }
    }

    /// <summary>
    /// The adapter over the TextMeshProUGUI on the same object.
    /// </summary>
    public class TextMeshProUGUIAdapter : MonoBehaviour, ITextMeshProUGUIAdapter {
        private TextMeshProUGUI text;

        private void Awake() {
            text = GetComponent<TextMeshProUGUI>();
        }

        public bool Enabled {
            get { return text.enabled; }
            set { text.enabled = value; }
        }

        public GameObject GameObject {
            get { return gameObject; }
        }

        public RectTransform RectTransform {
            get { return text.rectTransform; }
        }

        public string Text {
            get { return text.text; }
            set { text.text = value; }
        }

        /// <summary>
        /// This property has a setter only. Left, Center and Right map to the matching TMPro
        /// options, and any other cast value leaves the alignment unchanged.
        /// </summary>
        public TextAlignment Alignment {
            set {
                switch (value) {
                    case TextAlignment.Left:
                        text.alignment = TextAlignmentOptions.Left;
                        break;
                    case TextAlignment.Center:
                        text.alignment = TextAlignmentOptions.Center;
                        break;
                    case TextAlignment.Right:
                        text.alignment = TextAlignmentOptions.Right;
                        break;
                }
            }
        }

        public Color Color {
            get { return text.color; }
            set { text.color = value; }
        }

        public Vector4 Margin {
            get { return text.margin; }
            set { text.margin = value; }
        }

        /// <summary>
        /// The int is cast straight to TMPro.FontStyles with no translation, so combined flags pass
        /// through; for example, Bold (1) | Italic (2) = 3 gives bold italic.
        /// </summary>
        public int FontStyles {
            get { return (int)text.fontStyle; }
            set { text.fontStyle = (TMPro.FontStyles)value; }
        }

        /// <summary>
        /// Returns the RectTransform's rect size, which is the layout box and not the measured size
        /// of the rendered text.
        /// </summary>
        public Vector2 GetSize() {
            return text.rectTransform.rect.size;
        }

        public float FontSize {
            get { return text.fontSize; }
            set { text.fontSize = value; }
        }
    }

    /// <summary>
    /// Members are powers of two so they combine with bitwise OR; an int built from them is what
    /// FontStyles expects.
    /// </summary>
    public enum TextMeshFontStyles {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }
}
