// Stand-in for the Unity engine (UnityEngine.WaitForFixedUpdate): a coroutine resumes after the next FixedUpdate; not Unity's code.
namespace UnityEngine {
	public sealed class WaitForFixedUpdate : YieldInstruction {
	}
}
