// Stand-in for the Unity engine (UnityEngine.Networking.DownloadHandler): the body a request received (none here); not Unity's code.
namespace UnityEngine.Networking {
	public class DownloadHandler {
		internal DownloadHandler() {
		}

		public string text => null;
	}
}
