// Stand-in for the Unity engine (UnityEngine.Object): names, ids, Instantiate, Destroy and Unity's null semantics; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		static int nextInstanceId = 1;

		internal int instanceId;
		string objectName = "";
		internal bool isDestroyed;
		internal bool isPlaceholder;

		public Object() {
			instanceId = NewInstanceId();
		}

		/// <summary>
		/// Unity throws MissingReferenceException when the name of a destroyed object is read or
		/// set. This stub still reads and writes the stored name.
		/// </summary>
		public string name {
			get { return this is Component c && c.owner != null ? c.owner.name : objectName; }
			set {
				if (this is Component c && c.owner != null) c.owner.name = value; else objectName = value ?? "";
			}
		}

		internal static int NewInstanceId() => nextInstanceId++;

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => instanceId;

		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? Same(this, o) : other == null && !IsAlive(this);
		public override int GetHashCode() => instanceId;

		static bool IsAlive(Object o) => (object)o != null && !o.isDestroyed;

		static bool Same(Object a, Object b) {
			bool aNull = !IsAlive(a), bNull = !IsAlive(b);
			if (aNull && bNull) return true;
			if (aNull || bNull) return false;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object x, Object y) => Same(x, y);
		public static bool operator !=(Object x, Object y) => !Same(x, y);
		public static implicit operator bool(Object exists) => IsAlive(exists);

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

		public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
		public static void DestroyImmediate(Object obj) => Engine.DestroyImmediate(obj);
		public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

		public static T FindObjectOfType<T>() where T : Object => (T)Engine.FindObjectOfType(typeof(T));
		public static T[] FindObjectsOfType<T>() where T : Object {
			List<Object> found = Engine.FindObjectsOfType(typeof(T));
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++) result[i] = (T)found[i];
			return result;
		}
	}
}
