// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequest): reaches no network; every request completes at once as a network error; not Unity's code.
using System;

namespace UnityEngine.Networking {
	public class UnityWebRequest : IDisposable {
		const string NoNetwork = "no network in this stand-in";

		UnityWebRequest() {
		}

		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();
		public bool isDone { get; private set; }
		public bool isNetworkError => isDone;
		public bool isHttpError => false;
		public string error => isDone ? NoNetwork : null;

		public static UnityWebRequest Get(string uri) {
			return new UnityWebRequest();
		}

		public UnityWebRequestAsyncOperation SendWebRequest() {
			isDone = true;
			return new UnityWebRequestAsyncOperation();
		}

		public void Dispose() {
		}
	}
}
