// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): scripted behaviour with messages, coroutines and Invoke; not Unity's code.
using System.Collections;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		internal bool awoken;
		internal bool started;
		internal bool enableCalled;
		MessageTable messages;

		internal MessageTable Messages => messages ?? (messages = MessageTable.For(GetType()));

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new System.ArgumentNullException(nameof(routine));
			if (isDestroyed || owner == null || !owner.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine);
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach (Coroutine c in Engine.coroutines) {
				if (c.owner == this && c.routine == routine) c.done = true;
			}
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null && routine.owner == this) routine.done = true;
		}

		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

		/// <summary>
		/// Any repeatRate is accepted here, but Unity's own InvokeRepeating throws an exception for
		/// a rate at or near zero.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			Engine.invokes.Add(new Engine.InvokeEntry { owner = this, methodName = methodName, due = Time.time + time, repeatRate = repeatRate });
		}

		public void CancelInvoke() => Engine.CancelInvokes(this, null);
		public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);

		public bool IsInvoking() => IsInvoking(null);

		public bool IsInvoking(string methodName) {
			foreach (Engine.InvokeEntry e in Engine.invokes) {
				if (e.owner == this && !e.cancelled && (methodName == null || e.methodName == methodName)) return true;
			}
			return false;
		}
	}
}
