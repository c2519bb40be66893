// Stand-in for the Unity engine (UnityEngine.YieldInstruction): base of the things a coroutine can wait on; not Unity's code.
namespace UnityEngine {
	public class YieldInstruction {
	}
}
