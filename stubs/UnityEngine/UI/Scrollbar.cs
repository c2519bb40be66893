// Stand-in for the Unity engine (UnityEngine.UI.Scrollbar): a value and handle size in 0..1, raising onValueChanged on change; not Unity's code.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI {
	public class Scrollbar : Selectable {
		[Serializable]
		public class ScrollEvent : UnityEvent<float> {
		}

		float current;
		float handleSize = 0.2f;

		public RectTransform handleRect { get; set; }
		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

		public float value {
			get { return current; }
			set {
				float v = Mathf.Clamp01(value);
				if (v == current)
					return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}

		public float size {
			get { return handleSize; }
			set { handleSize = Mathf.Clamp01(value); }
		}
	}
}
