// Stand-in for the Unity engine (UnityEngine.GameObject): components, activation, tags, layers and scene look-ups; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal int sceneHandle;
		internal bool isAsset;
		internal string resourcePath;
		// Set on a placeholder whose JSON lists all its children ("m_NoOtherChildren"): a look-up of another child finds none, as in a written prefab.
		internal bool childrenComplete;
		string tagValue = "Untagged";

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) : this(name, true) {
		}

		public GameObject(string name, params Type[] components) : this(name, true) {
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool active) {
			this.name = name;
			activeSelfFlag = active;
			Transform t = new Transform();
			t.owner = this;
			components.Add(t);
			Engine.Register(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is kept as the layer in this stub, while Unity accepts only layers 0 to 31 and
		/// logs an error for any other value.
		/// </summary>
		public int layer { get; set; }

		public string tag {
			get { return tagValue; }
			// Any non-empty string becomes the tag in this stub, while Unity throws for a tag that
			// is not defined in the project's tag list. A null or empty value gives "Untagged"
			// here.
			set { tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag) => tagValue == tag;

		public bool activeSelf => activeSelfFlag;

		public bool activeInHierarchy {
			get {
				if (isDestroyed) return false;
				for (Transform t = transform; t != null; t = t.parentTransform) {
					if (!t.owner.activeSelfFlag || t.owner.isAsset) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value) => Engine.SetActive(this, value);

		public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));
		public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

		internal Component GetComponentPlain(Type type) {
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type) {
			Component c = GetComponentPlain(type);
			// When the component is missing, Unity gives null. On a placeholder, this stub adds a
			// blank component instead and returns it.
			if (c == null && isPlaceholder) c = Placeholders.AddBlankComponent(this, type);
			return c;
		}

		public T[] GetComponents<T>() {
			List<T> result = new List<T>();
			foreach (Component c in components) {
				if (c is T t) result.Add(t);
			}
			return result.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive) {
			foreach (GameObject go in Engine.Subtree(this, false)) {
				if (!includeInactive && !go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					if (c is T t) return t;
				}
			}
			// Asked of a placeholder, the component is added blank on the object itself, as GetComponent does, once: an inactive one gives the one added before.
			if (isPlaceholder) return GetComponentPlain(typeof(T)) is T added ? added : (T)(object)Placeholders.AddBlankComponent(this, typeof(T));
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			List<T> result = new List<T>();
			foreach (Component c in GetComponentsInChildren(typeof(T), includeInactive)) result.Add((T)(object)c);
			return result.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);

		public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
			List<Component> result = new List<Component>();
			foreach (GameObject go in Engine.Subtree(this, false)) {
				if (!includeInactive && !go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					if (type.IsInstanceOfType(c)) result.Add(c);
				}
			}
			return result.ToArray();
		}

		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parentTransform) {
				if (!t.owner.activeInHierarchy) continue;
				foreach (Component c in t.owner.components) {
					if (c is T found) return found;
				}
			}
			return default(T);
		}

		// Finds an active object by name, or by a path "a/b" ("/a/b" from a root). After a scene load, a missing one is a blank placeholder.
		public static GameObject Find(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			GameObject found = FindActive(name);
			if (found == null && Engine.sceneLoadedOnce) found = Placeholders.CreateScenePath(name);
			return found;
		}

		static GameObject FindActive(string path) {
			bool fromRoot = path.StartsWith("/");
			string[] parts = path.Trim('/').Split('/');
			foreach (GameObject go in Engine.gameObjects.ToArray()) {
				if (go.isDestroyed || go.isAsset || go.name != parts[0] || !go.activeInHierarchy) continue;
				if (fromRoot && go.transform.parentTransform != null) continue;
				Transform t = go.transform;
				for (int i = 1; i < parts.Length && t != null; i++) t = t.FindDirect(parts[i]);
				if (t != null && t.owner.activeInHierarchy) return t.owner;
			}
			return null;
		}	}
}
