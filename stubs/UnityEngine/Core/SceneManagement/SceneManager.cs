// Stand-in for the Unity engine (UnityEngine.SceneManagement.SceneManager): scene loads done at the frame's end; scenes load empty but for the objects a scene's JSON lists (see Resources); not Unity's code.
namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueSceneLoad(sceneName, mode);
		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Engine.QueueSceneLoad("Scene " + sceneBuildIndex, mode);

	}
}
