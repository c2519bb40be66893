// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequestAsyncOperation): a sent request, for a coroutine to wait on; not Unity's code.
namespace UnityEngine.Networking {
	public class UnityWebRequestAsyncOperation : AsyncOperation {
		internal UnityWebRequestAsyncOperation() {
			finished = true;
		}
	}
}
