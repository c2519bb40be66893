// Stand-in for TextMesh Pro (TMPro.TextMeshProUGUI): the UI text component (what the game's ITextMeshProUGUIAdapter wraps); not TextMesh Pro's code.
namespace TMPro {
	public class TextMeshProUGUI : TMP_Text {
	}
}
