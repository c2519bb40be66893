// Stand-in for the scenes and prefabs the repository lacks: blank objects made where the game looks one up, their serialized fields filled with blanks too; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	internal static class Placeholders {
		const int MaxDepth = 3;
		const int MaxObjectsPerFill = 256;
		static int budget;

		// A blank scene object (for a look-up after a scene load), active in the active scene, with a blank component of the type.
		internal static Component CreateSceneObject(string name, Type componentType) {
			GameObject go = new GameObject(name, false) { isPlaceholder = true };
			budget = MaxObjectsPerFill;
			Component c = CreateFilledComponent(go, componentType, 0);
			Engine.SetActive(go, true);
			return c;
		}

		internal static GameObject CreateScenePath(string path) {
			string[] parts = path.Trim('/').Split('/');
			Transform t = null;
			foreach (GameObject go in Engine.gameObjects) {
				if (!go.isDestroyed && !go.isAsset && go.name == parts[0] && go.activeInHierarchy) { t = go.transform; break; }
			}
			if (t == null) {
				GameObject root = new GameObject(parts[0], true) { isPlaceholder = true };
				t = root.transform;
			}
			for (int i = 1; i < parts.Length; i++) {
				if (parts[i].Length == 0) continue;
				t = t.FindDirect(parts[i]) ?? CreateChild(t, parts[i]);
			}
			return t.owner;
		}

		internal static Transform CreateChild(Transform parent, string name) {
			GameObject go = new GameObject(name, false) { isPlaceholder = true };
			if (parent is RectTransform) Engine.ToRectTransform(go);
			go.transform.SetParent(parent, false);
			Engine.SetActive(go, true);
			return go.transform;
		}

		// GetComponent asked of a placeholder object: a blank component of that type is added (and woken if the object is active).
		// An interface or abstract type asked of a placeholder stands for the one component type that implements it, as the prefab would hold.
		internal static Component AddBlankComponent(GameObject go, Type type) {
			if (type.IsAbstract || type.IsInterface) type = SoleImplementation(type);
			if (type == null || !typeof(Component).IsAssignableFrom(type)) return null;
			budget = MaxObjectsPerFill;
			Component c = CreateFilledComponent(go, type, 0);
			if (c != null && go.resourcePath != null && !SerializedFields.IsEngineType(type)) Resources.FillFromJson(go.resourcePath, c);
			if (c is MonoBehaviour b) Engine.Activate(b);
			return c;
		}

		static readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();

		static Type SoleImplementation(Type type) {
			Type found;
			if (implementations.TryGetValue(type, out found)) return found;
			var candidates = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => {
				try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
			}).Where(t => !t.IsAbstract && !t.IsInterface && typeof(Component).IsAssignableFrom(t) && type.IsAssignableFrom(t)).Take(2).ToList();
			found = candidates.Count == 1 ? candidates[0] : null;
			implementations[type] = found;
			return found;
		}

		static Component CreateFilledComponent(GameObject go, Type type, int depth) {
			if (type == typeof(RectTransform)) return Engine.ToRectTransform(go);
			if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
			Component c = Engine.CreateComponent(go, type);
			if (c != null) Fill(c, go, depth);
			return c;
		}

		// A blank asset for Resources.Load: an inactive GameObject (holding a blank component when one is asked), a ScriptableObject or another asset type; then its JSON.
		internal static Object CreateAsset(string path, Type type) {
			string name = path.Substring(path.LastIndexOf('/') + 1);
			budget = MaxObjectsPerFill;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				if (type.IsAbstract || type.IsInterface) return null;
				GameObject go = new GameObject(name, false) { isPlaceholder = true, isAsset = true, resourcePath = path };
				Object asset = type == typeof(GameObject) ? go : (Object)CreateFilledComponent(go, type, 0);
				Resources.FillFromJson(path, asset);
				return asset;
			}
			return CreateObject(type, name, null, 0, path);
		}

		internal static Component AddBlankToAsset(GameObject go, Type type) {
			if (type.IsAbstract || type.IsInterface) return null;
			budget = MaxObjectsPerFill;
			Component c = CreateFilledComponent(go, type, 0);
			if (c != null) Resources.FillFromJson(go.resourcePath, c);
			return c;
		}

		// Blank values for the serialized fields of the game's own types: Object fields get blank objects, strings "", arrays and lists empty.
		internal static void Fill(object target, GameObject host, int depth) {
			Type type = target.GetType();
			if (SerializedFields.IsEngineType(type)) return;
			foreach (FieldInfo f in SerializedFields.Of(type)) {
				object value = f.GetValue(target);
				Type ft = f.FieldType;
				if (value is Object existing ? existing : value != null) {
					if (!(value is Object) && !ft.IsValueType && !(value is string) && !(value is IEnumerable)) Fill(value, host, depth);
					continue;
				}
				if (ft == typeof(string)) {
					f.SetValue(target, "");
				} else if (ft.IsArray) {
					f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
				} else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
					f.SetValue(target, Activator.CreateInstance(ft));
				} else if (typeof(Object).IsAssignableFrom(ft)) {
					f.SetValue(target, CreateObject(ft, f.Name, host, depth + 1));
				} else if (!ft.IsValueType && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null) {
					object instance = Activator.CreateInstance(ft);
					f.SetValue(target, instance);
					Fill(instance, host, depth);
				}
			}
		}

		static Object CreateObject(Type type, string name, GameObject host, int depth, string jsonPath = null) {
			if (depth > MaxDepth || budget <= 0 || type.IsAbstract || type.IsInterface) return null;
			budget--;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				GameObject go = new GameObject(name, false) { isPlaceholder = true };
				if (host == null) {
					go.isAsset = true;
				} else {
					if (host.transform is RectTransform) Engine.ToRectTransform(go);
					go.transform.SetParent(host.transform, false);
				}
				Object result = type == typeof(GameObject) ? go : (Object)CreateFilledComponent(go, type, depth);
				if (host != null) Engine.SetActive(go, true);
				return result;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				ScriptableObject so = ScriptableObject.CreateBlank(type);
				so.name = name;
				so.isPlaceholder = true;
				Fill(so, null, depth);
				if (jsonPath != null) Resources.FillFromJson(jsonPath, so);
				ScriptableObject.Wake(so);
				return so;
			}
			if (type == typeof(Object) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			asset.isPlaceholder = true;
			if (jsonPath != null) Resources.FillFromJson(jsonPath, asset);
			return asset;
		}
	}
}
