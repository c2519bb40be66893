// Stand-in for the Unity engine (UnityEngine.CustomYieldInstruction): a coroutine waits while keepWaiting is true; not Unity's code.
using System.Collections;

namespace UnityEngine {
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }

		public object Current => null;

		public bool MoveNext() => keepWaiting;

		public virtual void Reset() {
		}
	}
}
