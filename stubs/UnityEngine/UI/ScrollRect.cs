// Stand-in for the Unity engine (UnityEngine.UI.ScrollRect): keeps its scroll position (0..1), moves its scrollbars with it and raises onValueChanged on change; not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour {
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> {
		}

		Vector2 position;
		Scrollbar horizontalBar;
		Scrollbar verticalBar;

		public bool horizontal { get; set; } = true;
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public Scrollbar horizontalScrollbar {
			get { return horizontalBar; }
			set {
				if (horizontalBar != null)
					horizontalBar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
				horizontalBar = value;
				if (horizontalBar != null)
					horizontalBar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
			}
		}

		public Scrollbar verticalScrollbar {
			get { return verticalBar; }
			set {
				if (verticalBar != null)
					verticalBar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
				verticalBar = value;
				if (verticalBar != null)
					verticalBar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
			}
		}

		public Vector2 normalizedPosition {
			get { return position; }
			set { SetPosition(value); }
		}

		public float horizontalNormalizedPosition {
			get { return position.x; }
			set { SetHorizontalNormalizedPosition(value); }
		}

		public float verticalNormalizedPosition {
			get { return position.y; }
			set { SetVerticalNormalizedPosition(value); }
		}

		void SetHorizontalNormalizedPosition(float value) {
			SetPosition(new Vector2(value, position.y));
		}

		void SetVerticalNormalizedPosition(float value) {
			SetPosition(new Vector2(position.x, value));
		}

		void SetPosition(Vector2 value) {
			// Both values are clamped to 0..1 here; Unity's ScrollRect does not clamp a normalized
			// position it is given, deriving it from its content and viewport, which this stub
			// lacks.
			value = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
			if (value.x == position.x && value.y == position.y)
				return;
			position = value;
			if (horizontalBar != null)
				horizontalBar.value = value.x;
			if (verticalBar != null)
				verticalBar.value = value.y;
			onValueChanged.Invoke(value);
		}
	}
}
