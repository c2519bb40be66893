// Stand-in for the Unity engine (UnityEngine.EventSystems.UIBehaviour): base of the UI components; not Unity's code.
namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		public virtual bool IsActive() {
			return isActiveAndEnabled;
		}
	}
}
