// Stand-in for the Unity engine's Instantiate: copies an object, or a GameObject with its children and components, remapping references inside the copy; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	internal static class Cloner {
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static readonly Dictionary<Type, List<FieldInfo>> engineFields = new Dictionary<Type, List<FieldInfo>>();

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation) {
			if ((object)original == null || original.isDestroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceObject = original as GameObject ?? (original as Component)?.owner;
			if (sourceObject == null) return CloneAsset(original);

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CreateCopies(sourceObject, map);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map)) {
				if (pair.Key is Component source && !(source is Transform)) CopyFields(source, pair.Value, map);
			}
			copy.name = sourceObject.name + "(Clone)";
			copy.resourcePath = sourceObject.resourcePath;
			// A copy of an asset is always made active here, whatever the asset's own flag says.
			// In Unity, a clone keeps the active state of the prefab root it came from.
			if (sourceObject.isAsset) copy.activeSelfFlag = true;

			Transform t = copy.transform;
			Transform s = sourceObject.transform;
			if (position.HasValue) {
				if (parent != null) t.SetParent(parent, false);
				t.position = position.Value;
				t.rotation = rotation.Value;
			} else if (parent != null) {
				if (worldSpace) {
					t.localPosition = s.position;
					t.localRotation = s.rotation;
					t.localScale = s.lossyScale;
					t.SetParent(parent, true);
				} else {
					t.SetParent(parent, false);
				}
			} else {
				t.localPosition = s.position;
				t.localRotation = s.rotation;
			}
			if (copy.activeInHierarchy) Engine.ActivateTree(copy);
			return original is Component ? (Object)map[original] : copy;
		}

		// Objects, transforms and components of the copy, inactive while they are built; the root is left unparented.
		static GameObject CreateCopies(GameObject source, Dictionary<object, object> map) {
			GameObject copy = new GameObject(source.name, false);
			map[source] = copy;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.hideFlags = source.hideFlags;
			copy.isPlaceholder = source.isPlaceholder;
			copy.childrenComplete = source.childrenComplete;
			Transform st = source.transform;
			if (st is RectTransform srt) {
				RectTransform rt = Engine.ToRectTransform(copy);
				rt.anchorMin = srt.anchorMin;
				rt.anchorMax = srt.anchorMax;
				rt.pivot = srt.pivot;
				rt.sizeDelta = srt.sizeDelta;
				rt.anchoredPosition = srt.anchoredPosition;
				rt.z = srt.z;
			} else {
				copy.transform.localPosition = st.localPosition;
			}
			copy.transform.localRotation = st.localRotation;
			copy.transform.localScale = st.localScale;
			map[st] = copy.transform;
			foreach (Component c in source.components) {
				if (c is Transform) continue;
				Component cc = Engine.CreateComponent(copy, c.GetType(), false);
				if (cc == null) continue;
				map[c] = cc;
				if (c is Behaviour b) ((Behaviour)cc).enabledFlag = b.enabledFlag;
			}
			foreach (Transform child in st.children) {
				GameObject childCopy = CreateCopies(child.owner, map);
				Transform ct = childCopy.transform;
				ct.parentTransform = copy.transform;
				copy.transform.children.Add(ct);
			}
			copy.activeSelfFlag = source.activeSelfFlag;
			return copy;
		}

		static Object CloneAsset(Object original) {
			Type type = original.GetType();
			Object copy;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (SerializedFields.IsEngineType(type)) {
				copy = (Object)memberwiseClone.Invoke(original, null);
				copy.instanceId = Object.NewInstanceId();
				copy.isDestroyed = false;
				map[original] = copy;
				CopyFields(original, copy, map);
			} else if (original is ScriptableObject) {
				copy = ScriptableObject.CreateInstance(type);
				map[original] = copy;
				CopyFields(original, copy, map);
			} else {
				copy = (Object)Activator.CreateInstance(type, true);
				map[original] = copy;
				CopyFields(original, copy, map);
			}
			copy.isPlaceholder = original.isPlaceholder;
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// Engine types copy every field they declare; the game's types copy their serialized fields, as Unity does.
		static List<FieldInfo> FieldsToCopy(Type type) {
			if (!SerializedFields.IsEngineType(type)) {
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && !SerializedFields.IsEngineType(t); t = t.BaseType) {
					foreach (FieldInfo f in SerializedFields.Of(t)) {
						if (f.DeclaringType == t) list.Add(f);
					}
				}
				for (Type t = type; t != null; t = t.BaseType) {
					if (SerializedFields.IsEngineType(t)) { list.AddRange(EngineFields(t)); break; }
				}
				return list;
			}
			return EngineFields(type);
		}

		static List<FieldInfo> EngineFields(Type type) {
			List<FieldInfo> list;
			if (engineFields.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!f.IsLiteral) list.Add(f);
				}
			}
			engineFields[type] = list;
			return list;
		}

		// .NET's own objects: dictionaries and sets are copied (one level), anything else is shared.
		static object CopyLibraryObject(object value, Type type) {
			if (type.IsGenericType) {
				Type definition = type.GetGenericTypeDefinition();
				if (definition == typeof(Dictionary<,>) || definition == typeof(HashSet<>)) {
					try {
						return Activator.CreateInstance(type, value);
					} catch (Exception) {
						return value;
					}
				}
			}
			return value;
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map) {
			foreach (FieldInfo f in FieldsToCopy(source.GetType())) {
				f.SetValue(target, Copy(f.GetValue(source), map));
			}
		}

		static object Copy(object value, Dictionary<object, object> map) {
			// A null field stays null in the copy. Unity's serializer instead fills a null field
			// of a plain serializable class with a new empty instance.
			if (value == null) return null;
			if (value is Object o) {
				object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
			if (value is Delegate) return null;
			if (!type.IsValueType) {
				object done;
				if (map.TryGetValue(value, out done)) return done;
			}
			if (value is Array array) {
				Type element = type.GetElementType();
				if (typeof(Delegate).IsAssignableFrom(element)) return Array.CreateInstance(element, 0);
				Array copy = (Array)array.Clone();
				map[value] = copy;
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(type);
				map[value] = list;
				if (typeof(Delegate).IsAssignableFrom(type.GetGenericArguments()[0])) return list;
				foreach (object item in (IList)value) list.Add(Copy(item, map));
				return list;
			}
			if (type.Assembly == typeof(object).Assembly) return CopyLibraryObject(value, type);
			bool engine = SerializedFields.IsEngineType(type);
			if (type.IsValueType) {
				if (engine || type.IsPrimitive) return value;
				object boxed = memberwiseClone.Invoke(value, null);
				CopyFields(value, boxed, map);
				return boxed;
			}
			if (!engine && (type.Attributes & TypeAttributes.Serializable) == 0) return value;
			object clone = engine ? memberwiseClone.Invoke(value, null) : RuntimeHelpers.GetUninitializedObject(type);
			// Recording the clone in map keeps an object that is referenced twice, or in a cycle,
			// shared within the copy. Outside SerializeReference fields, Unity's serializer gives
			// each such field its own separate copy.
			map[value] = clone;
			if (!engine) {
				ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor != null) ctor.Invoke(clone, null);
			}
			CopyFields(value, clone, map);
			return clone;
		}
	}
}
