// Stand-in for the Unity engine (UnityEngine.Events.UnityEvent): a list of listeners raised in order; not Unity's code.
namespace UnityEngine.Events {
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) {
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction call) {
			RemoveDelegate(call);
		}

		public void Invoke() {
			foreach (UnityAction call in Snapshot())
				call();
		}
	}
}
