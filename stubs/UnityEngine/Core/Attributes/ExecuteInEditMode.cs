// Stand-in for the Unity engine (UnityEngine.ExecuteInEditMode): runs a behaviour in the editor; no editor here, so it changes nothing; not Unity's code.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute {
	}
}
