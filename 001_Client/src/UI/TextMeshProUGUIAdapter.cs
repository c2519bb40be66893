using UnityEngine;

namespace Client.UI {
    /// <summary>
    /// Wraps a TextMesh Pro text component so UI code does not depend on it directly.
    /// </summary>
    public interface ITextMeshProUGUIAdapter {
        bool Enabled { get; set; }
        GameObject GameObject { get; }
        RectTransform RectTransform { get; }
        string Text { get; set; }
        TextAlignment Alignment { set; }
        Color Color { get; set; }
        Vector4 Margin { get; set; }
        /// <summary>
        /// A bit mask of TextMeshFontStyles values, for example Bold | Italic = 3.
        /// </summary>
        int FontStyles { get; set; }
        Vector2 GetSize();
        float FontSize { get; set; }
    }

    /// <summary>
    /// Bit flags that can be combined; each value must stay a distinct power of two.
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
