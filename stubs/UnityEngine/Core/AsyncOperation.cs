// Stand-in for the Unity engine (UnityEngine.AsyncOperation): a load that is done at a later frame (or at once); not Unity's code.
namespace UnityEngine {
	public class AsyncOperation : YieldInstruction {
		internal bool finished;

		public bool isDone => finished;
	}
}
