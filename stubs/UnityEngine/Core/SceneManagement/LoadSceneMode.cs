// Stand-in for the Unity engine (UnityEngine.SceneManagement.LoadSceneMode): replace the loaded scenes or add to them; not Unity's code.
namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode {
		Single = 0,
		Additive = 1
	}
}
