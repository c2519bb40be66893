// Stand-in for Unity Ads (UnityEngine.Advertisements.Advertisement): every placement is ready and a show finishes at once; not Unity's code.
namespace UnityEngine.Advertisements {
	public static class Advertisement {
		public static bool IsReady(string placementId) {
			return true;
		}

		public static void Show(string placementId, ShowOptions showOptions) {
			Debug.Log("[UnityAds] Show " + placementId + ": " + ShowResult.Finished);
			showOptions?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}
