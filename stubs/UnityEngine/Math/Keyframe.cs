// Stand-in for the Unity engine (UnityEngine.Keyframe): one key of an AnimationCurve; not Unity's code.
using System;

namespace UnityEngine {
	[Serializable]
	public struct Keyframe {
		/// <summary>
		/// Unlike Unity's Keyframe, this stub keeps no in or out weights and no weighted mode.
		/// </summary>
		[SerializeField] float m_Time;
		[SerializeField] float m_Value;
		[SerializeField] float m_InSlope;
		[SerializeField] float m_OutSlope;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) {
		}

		public Keyframe(float time, float value, float inTangent, float outTangent) {
			m_Time = time;
			m_Value = value;
			m_InSlope = inTangent;
			m_OutSlope = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InSlope; } set { m_InSlope = value; } }
		public float outTangent { get { return m_OutSlope; } set { m_OutSlope = value; } }
	}
}
