/*
 * Contract for an ad source: it reports whether unrewarded or rewarded ads are available, shows
 * one, and passes the outcome to a callback.
 */
using System;

namespace Client.Advertisements
{
    public interface IAdvertisementProvider
    {
        bool IsUnrewardedAvailable { get; }
        bool IsRewardedAvailable { get; }
        void ShowUnrewarded(Action<AdvertisementShowResult> result);
        void ShowRewarded(Action<AdvertisementShowResult> result);
    }
}
