// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.RewardBasedVideoAd): an ad is always ready; a load succeeds at once and a show finishes at once with the reward; not Google's code.
using System;

namespace GoogleMobileAds.Api {
	public class RewardBasedVideoAd {
		public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

		public event EventHandler<EventArgs> OnAdLoaded;
		// Loads never fail, so no handler is kept.
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad { add { } remove { } }
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;

		private RewardBasedVideoAd() {
		}

		public bool IsLoaded() {
			return true;
		}

		public void LoadAd(AdRequest request, string adUnitId) {
			UnityEngine.Debug.Log("[MobileAds] LoadAd " + adUnitId);
			OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}

		public void Show() {
			UnityEngine.Debug.Log("[MobileAds] Show: rewarded, closed");
			OnAdRewarded?.Invoke(this, new Reward());
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
