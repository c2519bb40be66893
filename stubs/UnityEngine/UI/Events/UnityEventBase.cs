// Stand-in for the Unity engine (UnityEngine.Events.UnityEventBase): the listener list shared by UnityEvents; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public abstract class UnityEventBase {
		readonly List<Delegate> listeners = new List<Delegate>();

		protected void AddDelegate(Delegate listener) {
			if (listener != null)
				listeners.Add(listener);
		}

		protected void RemoveDelegate(Delegate listener) {
			int i = listeners.LastIndexOf(listener);
			if (i >= 0)
				listeners.RemoveAt(i);
		}

		// A copy, so a listener may add or remove listeners while the event runs.
		protected Delegate[] Snapshot() {
			return listeners.ToArray();
		}

		public void RemoveAllListeners() {
			listeners.Clear();
		}
	}
}
