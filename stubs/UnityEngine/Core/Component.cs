// Stand-in for the Unity engine (UnityEngine.Component): a part attached to a GameObject, and the look-ups through it; not Unity's code.
using System;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject owner;

		public Component() {
			owner = Engine.constructingOwner;
		}

		/// <summary>
		/// Unity throws MissingReferenceException when gameObject or transform is read through a
		/// destroyed component. This stub returns the owner it kept.
		/// </summary>
		public GameObject gameObject => owner;
		public Transform transform => owner?.transform;

		public string tag {
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public bool CompareTag(string tag) => owner.CompareTag(tag);

		public T GetComponent<T>() => owner.GetComponent<T>();
		public Component GetComponent(Type type) => owner.GetComponent(type);
		public T[] GetComponents<T>() => owner.GetComponents<T>();
		public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type type) => owner.GetComponentsInChildren(type);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => owner.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
	}
}
