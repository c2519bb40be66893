// Stand-in for the Unity engine (UnityEngine.UI.InputField): keeps the text typed into it; not Unity's code.
namespace UnityEngine.UI {
	public class InputField : Selectable {
		public string text { get; set; } = "";
	}
}
