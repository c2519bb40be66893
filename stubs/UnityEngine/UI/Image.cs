// Stand-in for the Unity engine (UnityEngine.UI.Image): keeps its sprite and fill; draws nothing; not Unity's code.
namespace UnityEngine.UI {
	public class Image : MaskableGraphic {
		float fill = 1f;

		public Sprite sprite { get; set; }

		public float fillAmount {
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}

		public float alphaHitTestMinimumThreshold { get; set; }

		public override void SetNativeSize() {
			if (sprite != null)
				SetSize(sprite.rect.width, sprite.rect.height);
		}
	}
}
