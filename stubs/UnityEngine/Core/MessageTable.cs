// Stand-in for the Unity engine: finds a behaviour's message methods (Awake, Start, Update...) by reflection, as Unity does; not Unity's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal sealed class MessageTable {
		static readonly Dictionary<Type, MessageTable> tables = new Dictionary<Type, MessageTable>();

		internal MethodInfo Awake;
		internal MethodInfo Start;
		internal MethodInfo Update;
		internal MethodInfo LateUpdate;
		internal MethodInfo FixedUpdate;
		internal MethodInfo OnEnable;
		internal MethodInfo OnDisable;
		internal MethodInfo OnDestroy;

		internal static MessageTable For(Type type) {
			MessageTable table;
			if (!tables.TryGetValue(type, out table)) {
				table = new MessageTable {
					Awake = Find(type, "Awake"),
					Start = Find(type, "Start"),
					Update = Find(type, "Update"),
					LateUpdate = Find(type, "LateUpdate"),
					FixedUpdate = Find(type, "FixedUpdate"),
					OnEnable = Find(type, "OnEnable"),
					OnDisable = Find(type, "OnDisable"),
					OnDestroy = Find(type, "OnDestroy")
				};
				tables[type] = table;
			}
			return table;
		}

		// The most derived instance method of that name (parameterless, or taking the parameters given), public or not, declared below the engine's own base classes.
		internal static MethodInfo Find(Type type, string name, params Type[] parameters) {
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType) {
				MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
				if (m != null) return m;
			}
			return null;
		}
	}
}
