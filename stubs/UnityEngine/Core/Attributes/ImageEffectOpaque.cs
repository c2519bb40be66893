// Stand-in for the Unity engine (UnityEngine.ImageEffectOpaque): marks an OnRenderImage effect as run before transparent geometry; nothing renders here; not Unity's code.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ImageEffectOpaque : Attribute {
	}
}
