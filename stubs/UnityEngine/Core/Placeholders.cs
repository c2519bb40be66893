// Stand-in for the scenes and prefabs the repository lacks: blank objects made where the game looks one up, their serialized fields filled with blanks too; not Unity's code.
// A blank object has a RectTransform (a Transform that also lays out as UI), since the game's UI code casts its prefabs' transforms to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	internal static class Placeholders {
		// Unity's limit on nested [Serializable] classes; objects nest without a limit but for a type already being filled above (an endless prefab), left null.
		const int MaxNesting = 10;
		const int MaxObjectsPerFill = 20000;
		static int budget;
		static readonly HashSet<Type> filling = new HashSet<Type>();

		// A blank scene object (for a look-up after a scene load), active in the active scene, with a blank component of the type.
		internal static Component CreateSceneObject(string name, Type componentType) {
			GameObject go = new GameObject(name, false) { isPlaceholder = true };
			Engine.ToRectTransform(go);
			budget = MaxObjectsPerFill;
			Component c = CreateFilledComponent(go, componentType);
			Engine.SetActive(go, true);
			return c;
		}

		// A blank root object of the active scene, inactive until it is built.
		internal static GameObject CreateRoot(string name) {
			GameObject go = new GameObject(name, false) { isPlaceholder = true };
			Engine.ToRectTransform(go);
			return go;
		}

		internal static GameObject CreateScenePath(string path) {
			string[] parts = path.Trim('/').Split('/');
			Transform t = null;
			foreach (GameObject go in Engine.gameObjects) {
				if (!go.isDestroyed && !go.isAsset && go.name == parts[0] && go.activeInHierarchy) { t = go.transform; break; }
			}
			if (t == null) {
				GameObject root = new GameObject(parts[0], true) { isPlaceholder = true };
				Engine.ToRectTransform(root);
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
			Engine.ToRectTransform(go);
			go.transform.SetParent(parent, false);
			Engine.SetActive(go, true);
			return go.transform;
		}

		// GetComponent asked of a placeholder object: a blank component of that type is added (and woken if the object is active).
		// An interface or abstract type asked of a placeholder stands for the one component type that implements it, as the prefab would hold.
		internal static Component AddBlankComponent(GameObject go, Type type, bool wake = true) {
			if (type.IsAbstract || type.IsInterface) type = SoleImplementation(type);
			if (type == null || !typeof(Component).IsAssignableFrom(type)) return null;
			budget = MaxObjectsPerFill;
			Component c = CreateFilledComponent(go, type);
			if (c != null && go.resourcePath != null && !SerializedFields.IsEngineType(type)) Resources.FillFromJson(go.resourcePath, c);
			if (wake && c is MonoBehaviour b) Engine.Activate(b);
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

		static Component CreateFilledComponent(GameObject go, Type type) {
			if (type == typeof(RectTransform)) return Engine.ToRectTransform(go);
			if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
			Component c = Engine.CreateComponent(go, type);
			if (c != null) Fill(c, go, 0);
			// The engine's own references that such a component always holds in a prefab: a Scrollbar's handle.
			if (c is UI.Scrollbar bar) bar.handleRect = (RectTransform)CreateChild(go.transform, "Handle");
			return c;
		}

		// A blank asset for Resources.Load: an inactive GameObject (holding a blank component when one is asked), a ScriptableObject or another asset type; then its JSON.
		internal static Object CreateAsset(string path, Type type) {
			string name = path.Substring(path.LastIndexOf('/') + 1);
			budget = MaxObjectsPerFill;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				if (type.IsAbstract || type.IsInterface) return null;
				GameObject go = new GameObject(name, false) { isPlaceholder = true, isAsset = true, resourcePath = path };
				Engine.ToRectTransform(go);
				Object asset = type == typeof(GameObject) ? go : (Object)CreateFilledComponent(go, type);
				Resources.AddChildrenFromJson(path, go);
				Resources.FillFromJson(path, asset);
				return asset;
			}
			return CreateObject(type, name, null, path);
		}

		internal static Component AddBlankToAsset(GameObject go, Type type) {
			if (type.IsAbstract || type.IsInterface) return null;
			budget = MaxObjectsPerFill;
			Component c = CreateFilledComponent(go, type);
			if (c != null) Resources.FillFromJson(go.resourcePath, c);
			return c;
		}

		// Blank values for the serialized fields of the game's own types: Object fields get blank objects, strings "", arrays and lists empty (null elements blank objects),
		// nested [Serializable] classes and structs a blank instance (filled in turn, to Unity's nesting limit of 10).
		internal static void Fill(object target, GameObject host, int depth) {
			Type type = target.GetType();
			if (SerializedFields.IsEngineType(type)) return;
			bool own = target is Object && filling.Add(type);
			try {
				foreach (FieldInfo f in SerializedFields.Of(type)) FillField(f, target, host, depth);
			} finally {
				if (own) filling.Remove(type);
			}
		}

		static void FillField(FieldInfo f, object target, GameObject host, int depth) {
			object value = f.GetValue(target);
			Type ft = f.FieldType;
			if (IsInlineStruct(ft)) {
				if (depth < MaxNesting) {
					Fill(value, host, depth + 1);
					f.SetValue(target, value);
				}
				return;
			}
			if (value is Object existing ? existing : value != null) {
				if (value is IList list) FillElements(list, host, depth, f.Name);
				else if (!(value is Object) && !ft.IsValueType && !(value is string) && depth < MaxNesting) Fill(value, host, depth + 1);
				return;
			}
			if (ft == typeof(string)) {
				f.SetValue(target, "");
			} else if (ft.IsArray) {
				f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
			} else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
				f.SetValue(target, Activator.CreateInstance(ft));
			} else if (typeof(Object).IsAssignableFrom(ft)) {
				f.SetValue(target, CreateObject(ft, f.Name, host));
			} else if (!ft.IsValueType && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null && depth < MaxNesting) {
				object instance = Activator.CreateInstance(ft);
				f.SetValue(target, instance);
				Fill(instance, host, depth + 1);
			}
		}

		// A blank data asset, not yet woken (its JSON comes first).
		internal static ScriptableObject BlankScriptableObject(Type type, string name) {
			ScriptableObject so = ScriptableObject.CreateBlank(type);
			so.name = name;
			so.isPlaceholder = true;
			if (filling.Count == 0) budget = MaxObjectsPerFill;
			Fill(so, null, 0);
			return so;
		}

		// A blank art asset (a sprite, a texture...) of the given name, as a prefab's JSON names it.
		internal static Object BlankAsset(Type type, string name) {
			if (filling.Count == 0) budget = MaxObjectsPerFill;
			return CreateObject(type, name, null);
		}

		// The elements of an array or list (from JSON) of the game's own [Serializable] classes and structs, filled in turn.
		// An element of objects left null (an array sized by its initializer or by the JSON, as the prefab fills it) is a blank object too.
		static void FillElements(IList list, GameObject host, int depth, string name) {
			Type element = list.GetType().IsArray ? list.GetType().GetElementType() : list.GetType().GetGenericArguments()[0];
			if (typeof(Object).IsAssignableFrom(element)) {
				for (int i = 0; i < list.Count; i++) {
					if (!(list[i] is Object o && o)) list[i] = CreateObject(element, name + i, host);
				}
				return;
			}
			if (depth >= MaxNesting || !SerializedFields.IsSerializableType(element)) return;
			if (!IsInlineStruct(element) && (element.IsValueType || element == typeof(string) || element.IsAbstract || element.GetConstructor(Type.EmptyTypes) == null)) return;
			for (int i = 0; i < list.Count; i++) {
				object item = list[i] ?? Activator.CreateInstance(element);
				Fill(item, host, depth + 1);
				list[i] = item;
			}
		}

		// After a JSON fill: what the JSON left null is blank again, as Unity's serialized data never holds a null string, array or nested class.
		internal static void Refill(Object target) {
			if (filling.Count == 0) budget = MaxObjectsPerFill;
			Fill(target, (target as Component)?.owner, 0);
		}

		// A [Serializable] struct of the game's own (engine values such as Vector3 and Color keep their defaults).
		static bool IsInlineStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t != typeof(decimal) && !SerializedFields.IsEngineType(t);

		static Object CreateObject(Type type, string name, GameObject host, string jsonPath = null) {
			if (budget <= 0 || type.IsAbstract || type.IsInterface || filling.Contains(type)) return null;
			budget--;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				GameObject go = new GameObject(name, false) { isPlaceholder = true };
				Engine.ToRectTransform(go);
				if (host == null) {
					go.isAsset = true;
				} else {
					go.transform.SetParent(host.transform, false);
				}
				Object result = type == typeof(GameObject) ? go : (Object)CreateFilledComponent(go, type);
				if (host != null) Engine.SetActive(go, true);
				return result;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				ScriptableObject so = BlankScriptableObject(type, name);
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
