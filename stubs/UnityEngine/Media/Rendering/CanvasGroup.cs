// Stand-in for the Unity engine (UnityEngine.CanvasGroup): alpha and input switches for a UI subtree (Selectable reads interactable), and whether it ignores the groups above it; not Unity's code.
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
