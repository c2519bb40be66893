// Stand-in for the Unity engine (UnityEngine.Resources): the repository has no assets, so a load gives a blank placeholder, filled from <resources root>/<path>.json when that file exists; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;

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
			JsonUtility.FromJsonOverwrite(File.ReadAllText(file), target);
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
