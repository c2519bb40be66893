// Stand-in for the Unity engine (UnityEngine.AnimationCurve): keys evaluated with Hermite interpolation, clamped outside the keys; not Unity's code.
using System;

namespace UnityEngine {
	[Serializable]
	public class AnimationCurve {
		[SerializeField] Keyframe[] m_Curve;

		public AnimationCurve(params Keyframe[] keys) {
			m_Curve = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
			Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
		}

		public AnimationCurve() : this(new Keyframe[0]) {
		}

		public float Evaluate(float time) {
			Keyframe[] k = m_Curve ?? new Keyframe[0];
			if (k.Length == 0) return 0f;
			if (time <= k[0].time) return k[0].value;
			if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
			int i = 1;
			while (k[i].time < time) i++;
			Keyframe a = k[i - 1], b = k[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			float t = (time - a.time) / dt;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}
}
