// Stand-in for the Unity engine (UnityEngine.Assertions.Assert): the game imports the namespace but calls none of its checks, so it holds none; not Unity's code.
namespace UnityEngine.Assertions {
	public static class Assert {
	}
}
