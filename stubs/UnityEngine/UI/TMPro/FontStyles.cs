// Stand-in for TextMesh Pro (TMPro.FontStyles): text style flags, with the values the game's TextMeshFontStyles mirrors; not TextMesh Pro's code.
using System;

namespace TMPro {
	[Flags]
	public enum FontStyles {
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
