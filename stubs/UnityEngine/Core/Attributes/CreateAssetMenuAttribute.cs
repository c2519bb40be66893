// Stand-in for the Unity engine (UnityEngine.CreateAssetMenuAttribute): an editor menu entry for a ScriptableObject; kept, not used; not Unity's code.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute {
		public string fileName { get; set; }
		public string menuName { get; set; }
		public int order { get; set; }
	}
}
