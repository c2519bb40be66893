// Stand-in for the Unity engine (UnityEngine.RangeAttribute): an inspector slider range on a field; kept, not enforced; not Unity's code.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute {
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max) {
			this.min = min;
			this.max = max;
		}
	}
}
