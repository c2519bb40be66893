// Stand-in for the Unity engine: the player's inner state (objects, behaviour life cycle, destroys, scenes, the frame loop); not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	internal static class Engine {
		internal const int DontDestroyOnLoadScene = -1;

		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
		static readonly List<PendingSceneLoad> pendingLoads = new List<PendingSceneLoad>();
		internal static readonly List<SceneRecord> scenes = new List<SceneRecord>();
		internal static int activeScene;
		static int nextSceneHandle = 1;
		internal static bool sceneLoadedOnce;
		internal static GameObject constructingOwner;

		internal sealed class SceneRecord {
			internal int handle;
			internal string name;
		}

		internal sealed class InvokeEntry {
			internal MonoBehaviour owner;
			internal string methodName;
			internal float due;
			internal float repeatRate;
			internal bool cancelled;
		}

		struct PendingDestroy {
			internal Object target;
			internal float due;
		}

		sealed class PendingSceneLoad {
			internal string name;
			internal LoadSceneMode mode;
		}

		static Engine() {
			CreateBootScene();
		}

		static void CreateBootScene() {
			SceneRecord boot = new SceneRecord { handle = nextSceneHandle++, name = "Boot" };
			scenes.Add(boot);
			activeScene = boot.handle;
		}

		internal static SceneRecord FindScene(int handle) {
			foreach (SceneRecord s in scenes) if (s.handle == handle) return s;
			return null;
		}

		internal static void Register(GameObject go) {
			go.sceneHandle = activeScene;
			gameObjects.Add(go);
		}

		// ---------- messages ----------

		internal static void Call(MonoBehaviour target, MethodInfo method, params object[] args) {
			if (method == null) return;
			try {
				object result = method.Invoke(target, args);
				if (result is IEnumerator routine && method.Name == "Start") target.StartCoroutine(routine);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e, target);
			} catch (Exception e) {
				Debug.LogException(e, target);
			}
		}

		// A message Unity sends every behaviour of an active object that defines it (OnApplicationFocus, OnApplicationPause, OnApplicationQuit).
		internal static void SendToAll(string message, params object[] args) {
			Type[] parameters = Array.ConvertAll(args, a => a.GetType());
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (Alive(b) && b.owner.activeInHierarchy) Call(b, MessageTable.Find(b.GetType(), message, parameters), args);
			}
		}

		static bool Alive(MonoBehaviour b) => !b.isDestroyed && b.owner != null && !b.owner.isDestroyed;

		// Awake (once) and OnEnable for the behaviours of an object that is now active in the hierarchy.
		internal static void Activate(MonoBehaviour b) {
			if (!Alive(b) || b.owner.isAsset || !b.owner.activeInHierarchy) return;
			if (!b.awoken) {
				b.awoken = true;
				Call(b, b.Messages.Awake);
			}
			if (Alive(b) && b.enabled && !b.enableCalled && b.owner.activeInHierarchy) {
				b.enableCalled = true;
				Call(b, b.Messages.OnEnable);
			}
		}

		internal static void Deactivate(MonoBehaviour b, bool stopCoroutines) {
			if (b.enableCalled) {
				b.enableCalled = false;
				Call(b, b.Messages.OnDisable);
			}
			if (stopCoroutines) StopCoroutines(b);
		}

		internal static void ActivateTree(GameObject root) {
			foreach (GameObject go in Subtree(root, true)) {
				foreach (Component c in go.components.ToArray()) {
					if (c is MonoBehaviour b) Activate(b);
				}
			}
		}

		static void DeactivateTree(GameObject root) {
			foreach (GameObject go in Subtree(root, true)) {
				foreach (Component c in go.components.ToArray()) {
					if (c is MonoBehaviour b) Deactivate(b, true);
				}
			}
		}

		// The object and, below it, the objects whose own active flag is set (those that change with it).
		internal static List<GameObject> Subtree(GameObject root, bool onlySelfActive) {
			List<GameObject> list = new List<GameObject>();
			AddSubtree(root, onlySelfActive, list);
			return list;
		}

		static void AddSubtree(GameObject go, bool onlySelfActive, List<GameObject> list) {
			list.Add(go);
			foreach (Transform child in go.transform.children.ToArray()) {
				if (!onlySelfActive || child.owner.activeSelf) AddSubtree(child.owner, onlySelfActive, list);
			}
		}

		internal static void SetActive(GameObject go, bool value) {
			if (go.activeSelfFlag == value) return;
			bool was = go.activeInHierarchy;
			go.activeSelfFlag = value;
			HierarchyChanged(go, was);
		}

		internal static void HierarchyChanged(GameObject go, bool wasActiveInHierarchy) {
			bool now = go.activeInHierarchy;
			if (wasActiveInHierarchy == now) return;
			if (now) ActivateTree(go); else DeactivateTree(go);
		}

		internal static void BehaviourEnabledChanged(MonoBehaviour b) {
			if (b.owner == null || b.isDestroyed || b.owner.isAsset) return;
			if (b.enabled) {
				if (b.owner.activeInHierarchy) Activate(b);
			} else {
				Deactivate(b, false);
			}
		}

		// ---------- components ----------

		internal static Component CreateComponent(GameObject go, Type type, bool addRequired = true) {
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (!typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("AddComponent: " + type.FullName + " is not a Component");
			if (type.IsAbstract || type.IsInterface) {
				Debug.LogError("Cannot add component of abstract type " + type.Name);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (type == typeof(RectTransform)) return ToRectTransform(go);
				return go.transform;
			}
			foreach (RequireComponent req in addRequired ? (RequireComponent[])type.GetCustomAttributes(typeof(RequireComponent), true) : new RequireComponent[0]) {
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
					if (t != null && go.GetComponentPlain(t) == null) AddComponent(go, t);
				}
			}
			Component c;
			GameObject previous = constructingOwner;
			constructingOwner = go;
			try {
				c = (Component)Activator.CreateInstance(type, true);
			} finally {
				constructingOwner = previous;
			}
			c.owner = go;
			go.components.Add(c);
			if (c is MonoBehaviour b) behaviours.Add(b);
			return c;
		}

		internal static Component AddComponent(GameObject go, Type type) {
			Component c = CreateComponent(go, type);
			if (c is MonoBehaviour b) Activate(b);
			return c;
		}

		internal static RectTransform ToRectTransform(GameObject go) {
			Transform old = go.transform;
			if (old is RectTransform existing) return existing;
			RectTransform rt = new RectTransform();
			rt.owner = go;
			rt.localPosition = old.localPosition;
			rt.localRotation = old.localRotation;
			rt.localScale = old.localScale;
			rt.parentTransform = old.parentTransform;
			if (old.parentTransform != null) {
				int i = old.parentTransform.children.IndexOf(old);
				old.parentTransform.children[i] = rt;
			}
			foreach (Transform child in old.children) {
				child.parentTransform = rt;
				rt.children.Add(child);
			}
			old.children.Clear();
			go.components[0] = rt;
			old.isDestroyed = true;
			return rt;
		}

		// ---------- destroy ----------

		internal static void Destroy(Object obj, float delay) {
			if ((object)obj == null || obj.isDestroyed) return;
			if (IsAsset(obj)) {
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			pendingDestroys.Add(new PendingDestroy { target = obj, due = Time.time + Math.Max(0f, delay) });
		}

		internal static void DestroyImmediate(Object obj) {
			if ((object)obj != null && IsAsset(obj)) {
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			DestroyNow(obj);
		}

		static bool IsAsset(Object obj) {
			GameObject go = obj as GameObject ?? (obj as Component)?.owner;
			return go != null && go.isAsset;
		}

		internal static void DestroyNow(Object obj) {
			if ((object)obj == null || obj.isDestroyed) return;
			if (obj is GameObject go) {
				DestroyGameObject(go);
			} else if (obj is Transform) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			} else if (obj is Component c) {
				DestroyComponent(c);
			} else {
				if (obj is ScriptableObject so) {
					Call(so, "OnDisable");
					Call(so, "OnDestroy");
				}
				obj.isDestroyed = true;
			}
		}

		internal static void Call(ScriptableObject so, string message) {
			MethodInfo m = MessageTable.Find(so.GetType(), message);
			if (m == null) return;
			try {
				m.Invoke(so, null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e, so);
			}
		}

		static void DestroyGameObject(GameObject go) {
			List<GameObject> tree = Subtree(go, false);
			if (go.activeInHierarchy) DeactivateTree(go);
			foreach (GameObject g in tree) {
				foreach (Component c in g.components.ToArray()) {
					if (c is MonoBehaviour b) {
						StopCoroutines(b);
						CancelInvokes(b, null);
						if (b.awoken && !b.isDestroyed) {
							b.awoken = false;
							Call(b, b.Messages.OnDestroy);
						}
					}
				}
			}
			Transform t = go.transform;
			if (t.parentTransform != null) {
				t.parentTransform.children.Remove(t);
				t.parentTransform = null;
			}
			foreach (GameObject g in tree) {
				foreach (Component c in g.components) c.isDestroyed = true;
				g.isDestroyed = true;
				gameObjects.Remove(g);
			}
		}

		static void DestroyComponent(Component c) {
			if (c is MonoBehaviour b) {
				Deactivate(b, true);
				CancelInvokes(b, null);
				if (b.awoken) {
					b.awoken = false;
					Call(b, b.Messages.OnDestroy);
				}
			}
			c.owner?.components.Remove(c);
			c.isDestroyed = true;
		}

		internal static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.owner;
			if (go == null) return;
			if (go.transform.parentTransform != null) {
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			SetScene(go, DontDestroyOnLoadScene);
		}

		internal static void SetScene(GameObject go, int handle) {
			foreach (GameObject g in Subtree(go, false)) g.sceneHandle = handle;
		}

		// ---------- finding ----------

		internal static Object FindObjectOfType(Type type) {
			List<Object> found = FindObjectsOfType(type);
			if (found.Count > 0) return found[0];
			// After any scene load, a search that finds nothing creates a new placeholder object
			// holding the component and returns it. Unity returns null when no such object exists.
			if (sceneLoadedOnce && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Transform).IsAssignableFrom(type)) {
				return Placeholders.CreateSceneObject(type.Name, type);
			}
			return null;
		}

		// For look-ups other stand-ins answer (Camera.main): after a scene load, the placeholder of that name holding a T, made blank the first time; before, null.
		internal static T ScenePlaceholder<T>(string name, string tag = null) where T : Component {
			if (!sceneLoadedOnce) return null;
			foreach (GameObject go in gameObjects) {
				if (go.isPlaceholder && !go.isDestroyed && !go.isAsset && go.name == name && go.activeInHierarchy && go.GetComponentPlain(typeof(T)) is T found) return found;
			}
			// A missing object is created here. In Unity, such a look-up gives null when no
			// matching object exists.
			T created = (T)Placeholders.CreateSceneObject(name, typeof(T));
			if (tag != null && created != null) created.gameObject.tag = tag;
			return created;
		}

		internal static List<Object> FindObjectsOfType(Type type) {
			List<Object> result = new List<Object>();
			foreach (GameObject go in gameObjects.ToArray()) {
				if (go.isDestroyed || go.isAsset || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (Component c in go.components) {
					if (type.IsInstanceOfType(c)) result.Add(c);
				}
			}
			return result;
		}

		// ---------- coroutines and invokes ----------

		internal static void StopCoroutines(MonoBehaviour b) {
			foreach (Coroutine c in coroutines) {
				if (c.owner == b) c.done = true;
			}
		}

		internal static void CancelInvokes(MonoBehaviour b, string methodName) {
			foreach (InvokeEntry e in invokes) {
				if (e.owner == b && (methodName == null || e.methodName == methodName)) e.cancelled = true;
			}
		}

		static void RunInvokes() {
			foreach (InvokeEntry e in invokes.ToArray()) {
				if (e.cancelled || e.owner.isDestroyed) { e.cancelled = true; continue; }
				if (Time.time < e.due) continue;
				if (e.repeatRate > 0f) e.due += e.repeatRate; else e.cancelled = true;
				MethodInfo m = MessageTable.Find(e.owner.GetType(), e.methodName);
				if (m == null) {
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.methodName + " couldn't be called.");
					continue;
				}
				Call(e.owner, m);
			}
			invokes.RemoveAll(e => e.cancelled);
		}

		// ---------- frame ----------

		internal static void RunFrame() {
			Time.BeginFrame(EngineHost.FrameStep);
			RunStarts();
			while (Time.NextFixedStep()) {
				foreach (MonoBehaviour b in behaviours.ToArray()) {
					if (Updatable(b)) Call(b, b.Messages.FixedUpdate);
				}
				Rigidbody.MoveBodies(Time.fixedDeltaTime);
				Coroutine.Resume(Coroutine.Phase.FixedUpdate);
			}
			Time.EndFixedSteps();
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (Updatable(b)) Call(b, b.Messages.Update);
			}
			Coroutine.Resume(Coroutine.Phase.Update);
			RunInvokes();
			AI.NavMeshAgent.MoveAgents(Time.deltaTime);
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (Updatable(b)) Call(b, b.Messages.LateUpdate);
			}
			Coroutine.Resume(Coroutine.Phase.EndOfFrame);
			RunDestroys();
			RunSceneLoads();
			behaviours.RemoveAll(b => b.isDestroyed);
			coroutines.RemoveAll(c => c.done);
			Input.EndFrame();
		}

		static bool Updatable(MonoBehaviour b) => b.started && Alive(b) && b.enabled && b.owner.activeInHierarchy;

		static void RunStarts() {
			for (int pass = 0; pass < 8; pass++) {
				bool any = false;
				foreach (MonoBehaviour b in behaviours.ToArray()) {
					if (b.started || !b.awoken || !Alive(b) || !b.enabled || !b.owner.activeInHierarchy) continue;
					b.started = true;
					any = true;
					Call(b, b.Messages.Start);
				}
				if (!any) break;
			}
		}

		static void RunDestroys() {
			if (pendingDestroys.Count == 0) return;
			List<PendingDestroy> due = pendingDestroys.FindAll(p => p.due <= Time.time);
			pendingDestroys.RemoveAll(p => p.due <= Time.time);
			foreach (PendingDestroy p in due) DestroyNow(p.target);
		}

		// ---------- scenes ----------

		internal static void QueueSceneLoad(string name, LoadSceneMode mode) {
			pendingLoads.Add(new PendingSceneLoad { name = name, mode = mode });
		}

		static void RunSceneLoads() {
			while (pendingLoads.Count > 0) {
				PendingSceneLoad load = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				if (load.mode == LoadSceneMode.Single) {
					foreach (GameObject go in gameObjects.ToArray()) {
						if (!go.isDestroyed && !go.isAsset && go.sceneHandle != DontDestroyOnLoadScene && go.transform.parentTransform == null) DestroyNow(go);
					}
					pendingDestroys.RemoveAll(p => p.target.isDestroyed);
					scenes.Clear();
				}
				SceneRecord scene = new SceneRecord { handle = nextSceneHandle++, name = load.name };
				scenes.Add(scene);
				if (load.mode == LoadSceneMode.Single) {
					activeScene = scene.handle;
					Time.LevelLoaded();
				}
				sceneLoadedOnce = true;
				// The new scene's objects come from Resources.AddSceneObjects, keyed by the scene
				// name. Unity loads them from the scene's saved data.
				Resources.AddSceneObjects(load.name, scene.handle);
			}
		}

		// ---------- reset ----------

		internal static void Reset() {
			pendingLoads.Clear();
			foreach (GameObject go in gameObjects.ToArray()) {
				if (!go.isDestroyed && go.transform.parentTransform == null) DestroyNow(go);
			}
			foreach (GameObject go in gameObjects.ToArray()) DestroyNow(go);
			gameObjects.Clear();
			behaviours.Clear();
			foreach (Coroutine c in coroutines) c.done = true;
			coroutines.Clear();
			invokes.Clear();
			pendingDestroys.Clear();
			pendingLoads.Clear();
			scenes.Clear();
			sceneLoadedOnce = false;
			CreateBootScene();
			Resources.ClearCache();
			Time.Reset();
			Input.Reset();
		}
	}
}
