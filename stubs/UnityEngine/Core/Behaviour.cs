// Stand-in for the Unity engine (UnityEngine.Behaviour): a component that can be enabled and disabled; not Unity's code.
namespace UnityEngine {
	public class Behaviour : Component {
		internal bool enabledFlag = true;

		public bool enabled {
			get { return enabledFlag; }
			set {
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (this is MonoBehaviour b) Engine.BehaviourEnabledChanged(b);
			}
		}

		public bool isActiveAndEnabled => enabledFlag && !isDestroyed && owner != null && owner.activeInHierarchy;
	}
}
