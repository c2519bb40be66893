// Stand-in for the Unity engine's serializer rules: which fields of a type Unity saves (public or [SerializeField], not static, readonly or [NonSerialized]); not Unity's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal static class SerializedFields {
		static readonly Dictionary<Type, List<FieldInfo>> cache = new Dictionary<Type, List<FieldInfo>>();
		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		internal static bool IsEngineType(Type t) => t.Assembly == engineAssembly;

		// The serialized fields of a type and its bases (below the engine's own base classes), most derived first.
		internal static List<FieldInfo> Of(Type type) {
			List<FieldInfo> list;
			if (cache.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			HashSet<string> names = new HashSet<string>();
			for (Type t = type; t != null && t != typeof(object) && !IsCoreBase(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					if (!IsSerializableType(f.FieldType)) continue;
					// Here a base-class field is skipped without a word when a more derived class
					// already serializes that name. Unity reports an error when one field name is
					// serialized twice in a class and its bases.
					if (names.Add(f.Name)) list.Add(f);
				}
			}
			cache[type] = list;
			return list;
		}

		static bool IsCoreBase(Type t) =>
			t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

		internal static bool IsSerializableType(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
			return (t.Attributes & TypeAttributes.Serializable) != 0 || (t.IsValueType && IsEngineType(t));
		}

		static bool IsElementType(Type t) =>
			!t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);
	}
}
