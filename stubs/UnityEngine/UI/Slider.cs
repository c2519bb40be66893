// Stand-in for the Unity engine (UnityEngine.UI.Slider): a value kept within its min and max; not Unity's code.
namespace UnityEngine.UI {
	public class Slider : Selectable {
		float min;
		float max = 1f;
		float current;

		public float minValue {
			get { return min; }
			set { min = value; current = Clamp(current); }
		}

		public float maxValue {
			get { return max; }
			set { max = value; current = Clamp(current); }
		}

		public float value {
			get { return current; }
			set { current = Clamp(value); }
		}

		float Clamp(float v) {
			return Mathf.Clamp(v, min, max);
		}
	}
}
