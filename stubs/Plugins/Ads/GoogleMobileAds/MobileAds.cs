// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.MobileAds): starts the ads SDK; not Google's code.
namespace GoogleMobileAds.Api {
	public static class MobileAds {
		public static void Initialize(string appId) {
			UnityEngine.Debug.Log("[MobileAds] Initialize " + appId);
		}
	}
}
