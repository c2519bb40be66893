// Stand-in for the Unity engine (UnityEngine.ApplicationInstallMode): how the application was installed; not Unity's code.
namespace UnityEngine {
	public enum ApplicationInstallMode {
		Unknown = 0,
		Store = 1,
		DeveloperBuild = 2,
		Adhoc = 3,
		Enterprise = 4,
		Editor = 5
	}
}
