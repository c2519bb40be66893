/*
 * Wraps Unity Ads behind IAdvertisementProvider as one shared instance, since the constructor is
 * private. Both show methods go through Show, which reports Unavailable at once when the placement
 * is not ready. Otherwise Show maps Unity's ShowResult to AdvertisementShowResult in the ads
 * callback.
 */
using System;
using Client.Advertisements;
using UnityEngine.Advertisements;

namespace Assets.Scripts.Advertisement
{
    /// <summary>
    /// The advertisement provider the lobby registers at start: Unity Ads, with an interstitial
    /// video and a rewarded video placement.
    /// </summary>
    public class AdvertisementProvider : IAdvertisementProvider
    {
        private const string RewardedId = "rewardedVideo";
        private const string UnrewardedId = "video";

        public static readonly AdvertisementProvider Instance = new AdvertisementProvider();

        private AdvertisementProvider()
        {
        }

        /// <summary>
        /// Readiness is asked of Unity Ads on every read and never cached.
        /// </summary>
        public bool IsUnrewardedAvailable => UnityEngine.Advertisements.Advertisement.IsReady(UnrewardedId);
        public bool IsRewardedAvailable => UnityEngine.Advertisements.Advertisement.IsReady(RewardedId);

        public void ShowUnrewarded(Action<AdvertisementShowResult> result)
        {
            Show(UnrewardedId, result);
        }

        public void ShowRewarded(Action<AdvertisementShowResult> result)
        {
            Show(RewardedId, result);
        }

        private static void Show(string placementId, Action<AdvertisementShowResult> result)
        {
            if (!UnityEngine.Advertisements.Advertisement.IsReady(placementId))
            {
                // Here the callback runs before Show returns. When an ad is shown, it runs later,
                // once the ad closes, so callers must handle both timings.
                result(AdvertisementShowResult.Unavailable);
                return;
            }
            UnityEngine.Advertisements.Advertisement.Show(placementId, new ShowOptions
            {
                resultCallback = showResult => result(showResult == ShowResult.Finished ? AdvertisementShowResult.Finished
                    : showResult == ShowResult.Skipped ? AdvertisementShowResult.Skipped : AdvertisementShowResult.Failed)
            });
        }
    }
}
