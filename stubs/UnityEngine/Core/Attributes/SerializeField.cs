// Stand-in for the Unity engine (UnityEngine.SerializeField): marks a private field as serialized (read by JsonUtility and Instantiate); not Unity's code.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {
	}
}
