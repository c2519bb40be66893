// Stand-in for the Unity engine (UnityEngine.UI.Graphic): colour, material and canvas of a UI element; draws nothing; not Unity's code.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour {
		static Material defaultMaterial;
		Material customMaterial;

		static Material defaultGraphicMaterial {
			get {
				if (defaultMaterial == null)
					defaultMaterial = new Material(Shader.Find("UI/Default"));
				return defaultMaterial;
			}
		}

		public virtual Color color { get; set; } = Color.white;
		public virtual bool raycastTarget { get; set; } = true;

		public virtual Material material {
			get { return customMaterial != null ? customMaterial : defaultGraphicMaterial; }
			set { customMaterial = value; }
		}

		public RectTransform rectTransform => transform as RectTransform;

		// The nearest Canvas in the parents, as Unity finds it.
		public Canvas canvas => GetComponentInParent<Canvas>();

		// Unity fades the canvas renderer's colour over time, not `color`; nothing is drawn here, so there is nothing to fade.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) {
		}

		public virtual void SetNativeSize() {
		}

		// Makes the rect the given size in pixels, anchors closed, as Unity's SetNativeSize does.
		protected void SetSize(float width, float height) {
			RectTransform rt = rectTransform;
			if (rt == null)
				return;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(width, height);
		}
	}
}
