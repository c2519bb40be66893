// Stand-in for the Unity engine (UnityEngine.ScriptableObject): a data asset; CreateInstance runs its Awake and OnEnable; not Unity's code.
using System;

namespace UnityEngine {
	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type) {
			ScriptableObject so = CreateBlank(type);
			Wake(so);
			return so;
		}

		internal static ScriptableObject CreateBlank(Type type) {
			if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException("Instance of " + type.Name + " couldn't be created.");
			return (ScriptableObject)Activator.CreateInstance(type, true);
		}

		internal static void Wake(ScriptableObject so) {
			Engine.Call(so, "Awake");
			Engine.Call(so, "OnEnable");
		}
	}
}
