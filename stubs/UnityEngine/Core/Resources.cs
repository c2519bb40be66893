// Stand-in for the Unity engine (UnityEngine.Resources): the repository has no assets, so a load gives a blank placeholder, filled from <resources root>/<path>.json when that file exists; not Unity's code.
// The JSON holds the serialized fields of the component asked for; for a prefab it may also hold "m_Children", the prefab's child objects in order:
// each {"m_Name": "...", "m_Children": [...]} plus any properties of the child's RectTransform (e.g. "anchoredPosition": {"x": 0, "y": -40}).
// A child named as one the blank already has (a serialized field's object) is that child. Other children are still made blank when looked up,
// unless the object says "m_NoOtherChildren": true (its list is complete, as where the code walks children until one is missing).
// An object may list its components too, "m_Components": [{"m_Script": "WorldMapTextureRenderer", fields...}], each added blank, then filled from its fields;
// so may the prefab's root, for components other than the one asked for (e.g. the engine's own, whose fields the root's JSON does not fill).
// An object, the prefab's root too, may name its layer, "m_Layer": "Player".
// A scene has no JSON of its own in Unity; here <resources root>/Scenes/<scene name>.json, when it exists, lists the objects the loaded scene holds
// ({"m_Children": [root objects]}), for scene objects that nothing looks up by name but whose behaviours the game relies on.
// A reference to an object of the prefab (a field, an engine property such as a ScrollRect's scrollbar) may be written by its path from the object being filled: {"m_Path": "Scrollbar"}.
// A data asset (ScriptableObject) the prefab holds in a field or array is written in place: {"m_Script": "SkinItemData", "m_Name": "BaseBigGuySkin", fields...}.
// Art it links (a Sprite, an AnimationClip...) may be written {"m_Name": "GoldStars", fields...}: a blank of that name, where the game tells assets by name;
// e.g. an Animation's clips with their lengths: {"m_Script": "UnityEngine.Animation", "m_Animations": [{"m_Name": "ShowMenuView", "m_Length": 0.5}]}.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine {
	public static class Resources {
		static readonly Dictionary<string, List<Object>> cache = new Dictionary<string, List<Object>>();
		static string foundRoot;

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path) => Load(path, typeof(GameObject));

		public static Object Load(string path, Type systemTypeInstance) {
			if (path == null) throw new ArgumentNullException(nameof(path));
			if (systemTypeInstance == typeof(Object)) systemTypeInstance = typeof(GameObject);
			path = path.Trim('/');
			List<Object> assets;
			if (!cache.TryGetValue(path, out assets)) cache[path] = assets = new List<Object>();
			assets.RemoveAll(a => a.isDestroyed);
			GameObject prefab = null;
			foreach (Object a in assets) {
				if (a is GameObject go) prefab = go;
				else if (systemTypeInstance.IsInstanceOfType(a)) return a;
			}
			bool wantsObject = systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance);
			if (wantsObject && prefab != null) {
				if (systemTypeInstance == typeof(GameObject)) return prefab;
				Component existing = prefab.GetComponentPlain(systemTypeInstance);
				if (existing != null) return existing;
				return Placeholders.AddBlankToAsset(prefab, systemTypeInstance);
			}
			Object asset = Placeholders.CreateAsset(path, systemTypeInstance);
			if (asset == null) return null;
			assets.Add(asset is Component c ? c.owner : asset);
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object => new T[0];

		public static ResourceRequest LoadAsync<T>(string path) where T : Object {
			ResourceRequest request = new ResourceRequest();
			request.loaded = Load(path, typeof(T));
			request.finished = true;
			return request;
		}

		// <resources root>/<path>.json, when the repository ships one, overwrites the blank's serialized fields.
		internal static void FillFromJson(string path, Object target) {
			string root = Root;
			if (root == null) return;
			string file = Path.Combine(root, path + ".json");
			if (!File.Exists(file)) return;
			FillFromJson(target, File.ReadAllText(file));
		}

		static void FillFromJson(Object target, string json) {
			GameObject host = JsonUtility.readingHost;
			JsonUtility.readingAsset++;
			JsonUtility.readingHost = (target as Component)?.owner ?? host;
			try {
				JsonUtility.FromJsonOverwrite(json, target);
			} finally {
				JsonUtility.readingAsset--;
				JsonUtility.readingHost = host;
			}
			Placeholders.Refill(target);
		}

		// The prefab's children from the "m_Children" of <path>.json, made once, when the prefab is first loaded.
		internal static void AddChildrenFromJson(string path, GameObject prefab) {
			string root = Root;
			if (root == null) return;
			string file = Path.Combine(root, path + ".json");
			if (!File.Exists(file)) return;
			if (!(JToken.Parse(File.ReadAllText(file)) is JObject json)) return;
			if (json["m_Children"] is JArray children) AddChildren(prefab.transform, children);
			if (json["m_Components"] is JArray components) AddComponents(prefab.transform, components);
			if (json["m_Layer"] != null) prefab.layer = LayerMask.NameToLayer((string)json["m_Layer"]);
		}

		// The objects a loaded scene holds, from <resources root>/Scenes/<scene name>.json: its "m_Children" are the scene's root objects.
		internal static void AddSceneObjects(string sceneName, int sceneHandle) {
			string root = Root;
			if (root == null) return;
			string file = Path.Combine(root, "Scenes", sceneName + ".json");
			if (!File.Exists(file)) return;
			if (!(JToken.Parse(File.ReadAllText(file)) is JObject json && json["m_Children"] is JArray roots)) return;
			foreach (JToken token in roots) {
				GameObject go = Placeholders.CreateRoot((string)token["m_Name"] ?? "GameObject");
				Engine.SetScene(go, sceneHandle);
				Fill(go.transform, (JObject)token.DeepClone());
				Engine.SetActive(go, true);
			}
		}

		static void AddChildren(Transform parent, JArray specs) {
			foreach (JToken token in specs) {
				JObject spec = (JObject)token.DeepClone();
				string name = (string)spec["m_Name"] ?? "Child" + parent.childCount;
				Fill(parent.FindDirect(name) ?? Placeholders.CreateChild(parent, name), spec);
			}
		}

		static void Fill(Transform t, JObject spec) {
			if (spec["m_Children"] is JArray children) AddChildren(t, children);
			if (spec["m_Components"] is JArray components) AddComponents(t, components);
			if ((bool?)spec["m_NoOtherChildren"] == true) t.owner.childrenComplete = true;
			if (spec["m_Layer"] != null) t.owner.layer = LayerMask.NameToLayer((string)spec["m_Layer"]);
			spec.Remove("m_Layer");
			spec.Remove("m_Name");
			spec.Remove("m_Children");
			spec.Remove("m_Components");
			spec.Remove("m_NoOtherChildren");
			if (spec.Count > 0) JsonUtility.FromJsonOverwrite(spec.ToString(), t);
		}

		static void AddComponents(Transform t, JArray components) {
			foreach (JToken c in components) {
				JObject fields = (JObject)c.DeepClone();
				Type type = JsonUtility.FindType((string)fields["m_Script"] ?? "", typeof(Component));
				if (type == null) throw new ArgumentException("No component class " + fields["m_Script"]);
				fields.Remove("m_Script");
				Component component = t.owner.GetComponentPlain(type) ?? Placeholders.AddBlankComponent(t.owner, type, false);
				FillFromJson(component, fields.ToString());
			}
		}

		// CLIENT_RESOURCES_ROOT when set, else 002_Assets/Resources of the first folder above the working or program directory that has 002_Assets.
		internal static string Root {
			get {
				string setting = Environment.GetEnvironmentVariable("CLIENT_RESOURCES_ROOT");
				if (!string.IsNullOrEmpty(setting)) return setting;
				if (foundRoot == null) foundRoot = WalkUp(Directory.GetCurrentDirectory()) ?? WalkUp(AppContext.BaseDirectory) ?? "";
				return foundRoot.Length == 0 ? null : foundRoot;
			}
		}

		static string WalkUp(string start) {
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
				if (Directory.Exists(Path.Combine(dir.FullName, "002_Assets", "Resources"))) return Path.Combine(dir.FullName, "002_Assets", "Resources");
			}
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
				if (Directory.Exists(Path.Combine(dir.FullName, "002_Assets"))) return Path.Combine(dir.FullName, "002_Assets", "Resources");
			}
			return null;
		}

		internal static void ClearCache() => cache.Clear();
	}
}
