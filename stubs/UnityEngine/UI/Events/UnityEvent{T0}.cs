// Stand-in for the Unity engine (UnityEngine.Events.UnityEvent<T0>): a list of one-argument listeners raised in order; not Unity's code.
namespace UnityEngine.Events {
	public abstract class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) {
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction<T0> call) {
			RemoveDelegate(call);
		}

		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> call in Snapshot())
				call(arg0);
		}
	}
}
