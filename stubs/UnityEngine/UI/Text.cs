// Stand-in for the Unity engine (UnityEngine.UI.Text): keeps its text; draws nothing; not Unity's code.
namespace UnityEngine.UI {
	public class Text : MaskableGraphic {
		string value = "";

		public virtual string text {
			get { return value; }
			set { this.value = value ?? ""; }
		}
	}
}
