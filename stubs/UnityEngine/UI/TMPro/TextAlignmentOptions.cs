// Stand-in for TextMesh Pro (TMPro.TextAlignmentOptions): where text sits in its rect; not TextMesh Pro's code.
namespace TMPro {
	public enum TextAlignmentOptions {
		TopLeft,
		Left,
		Center,
		Right
	}
}
