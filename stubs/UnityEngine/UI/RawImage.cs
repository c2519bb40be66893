// Stand-in for the Unity engine (UnityEngine.UI.RawImage): keeps its texture; draws nothing; not Unity's code.
namespace UnityEngine.UI {
	public class RawImage : MaskableGraphic {
		public Texture texture { get; set; }

		public override void SetNativeSize() {
			if (texture != null)
				SetSize(texture.width, texture.height);
		}
	}
}
