// Stand-in for the Unity engine (UnityEngine.Serialization.FormerlySerializedAsAttribute): the old name of a renamed serialized field; not Unity's code.
using System;

namespace UnityEngine.Serialization {
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute {
		readonly string m_oldName;

		public FormerlySerializedAsAttribute(string oldName) {
			m_oldName = oldName;
		}
	}
}
