// Stand-in for the Unity engine (UnityEngine.ResourceRequest): Resources.LoadAsync's answer, done at once with the asset; not Unity's code.
namespace UnityEngine {
	public class ResourceRequest : AsyncOperation {
		internal Object loaded;

		public Object asset => loaded;
	}
}
