// Stand-in for the Unity engine (UnityEngine.SceneManagement.Scene): a handle on a loaded (empty, unwritten) scene; not Unity's code.
namespace UnityEngine.SceneManagement {
	public struct Scene {
		readonly int handle;

		internal Scene(int handle) {
			this.handle = handle;
		}

		public string name => Engine.FindScene(handle)?.name ?? (handle == Engine.DontDestroyOnLoadScene ? "DontDestroyOnLoad" : null);

		public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
		public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
		public override bool Equals(object other) => other is Scene s && s.handle == handle;
		public override int GetHashCode() => handle;
	}
}
