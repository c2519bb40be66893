// Stand-in for the Unity engine (UnityEngine.CanvasGroup): alpha and input switches for a UI subtree, up to a group that ignores its parents (Selectable reads interactable); not Unity's code.
namespace UnityEngine {
	public sealed class CanvasGroup : Behaviour {
		float groupAlpha = 1f;

		public float alpha {
			get { return groupAlpha; }
			set { groupAlpha = Mathf.Clamp01(value); }
		}

		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}
}
