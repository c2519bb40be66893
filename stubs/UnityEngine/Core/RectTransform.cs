// Stand-in for the Unity engine (UnityEngine.RectTransform): a UI rectangle laid out from anchors, pivot and size in its parent's rectangle; not Unity's code.
namespace UnityEngine {
	public sealed class RectTransform : Transform {
		public enum Axis {
			Horizontal = 0,
			Vertical = 1
		}

		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 anchoredPositionValue;
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);
		internal float z;

		public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; } }
		public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; } }
		public Vector2 anchoredPosition { get { return anchoredPositionValue; } set { anchoredPositionValue = value; } }
		public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }
		public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }

		Rect ParentRect => parentTransform is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

		public Rect rect {
			get {
				Vector2 parentSize = ParentRect.size;
				Vector2 size = Vector2.Scale(parentSize, anchorMaxValue - anchorMinValue) + sizeDeltaValue;
				return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
			}
		}

		// The point of the parent's rectangle the anchoredPosition is measured from.
		Vector2 AnchorReference {
			get {
				Rect p = ParentRect;
				Vector2 anchor = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
				return p.position + Vector2.Scale(p.size, anchor);
			}
		}

		internal override Vector3 GetLocalPosition() {
			Vector2 p = AnchorReference + anchoredPositionValue;
			return new Vector3(p.x, p.y, z);
		}

		internal override void SetLocalPosition(Vector3 value) {
			anchoredPositionValue = new Vector2(value.x, value.y) - AnchorReference;
			z = value.z;
		}

		public Vector2 offsetMin {
			get { return anchoredPositionValue - Vector2.Scale(sizeDeltaValue, pivotValue); }
			set {
				Vector2 offset = value - offsetMin;
				sizeDeltaValue -= offset;
				anchoredPositionValue += Vector2.Scale(offset, Vector2.one - pivotValue);
			}
		}

		public Vector2 offsetMax {
			get { return anchoredPositionValue + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
			set {
				Vector2 offset = value - offsetMax;
				sizeDeltaValue += offset;
				anchoredPositionValue += Vector2.Scale(offset, pivotValue);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size) {
			int i = (int)axis;
			Vector2 parentSize = ParentRect.size;
			Vector2 s = sizeDeltaValue;
			s[i] = size - parentSize[i] * (anchorMaxValue[i] - anchorMinValue[i]);
			sizeDeltaValue = s;
		}

		/// <summary>
		/// This is private here, while Unity's GetLocalCorners is public. Only GetWorldCorners
		/// calls it.
		/// </summary>
		void GetLocalCorners(Vector3[] fourCornersArray) {
			if (fourCornersArray == null || fourCornersArray.Length < 4) {
				Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray) {
			GetLocalCorners(fourCornersArray);
			if (fourCornersArray == null || fourCornersArray.Length < 4) return;
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}
}
