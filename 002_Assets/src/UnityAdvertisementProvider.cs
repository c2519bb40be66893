/*
 * Adapts the Unity Ads API to the game's advertisement-provider interface and registers itself
 * with Main on Start. Both show methods pass the Unity Ads placement and route its result through
 * one mapping into the game's own result values.
 */
using System;
using Client;
using Client.Advertisements;
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdvertisementProvider : MonoBehaviour, IAdvertisementProvider
{
    private const string RewardedId = "rewardedVideo";
    private const string UnrewardedId = "video";

    private void Start()
    {
        Main.InitAdvertisementProvider(this);
    }

    public bool IsUnrewardedAvailable => false;
    public bool IsRewardedAvailable => Advertisement.IsReady(RewardedId);

    /// <summary>
    /// Shows the unrewarded placement without checking readiness, even though IsUnrewardedAvailable
    /// reports false.
    /// </summary>
    public void ShowUnrewarded( Action<AdvertisementShowResult> result )
    {
        Advertisement.Show(UnrewardedId, new ShowOptions
        {
            resultCallback = showResult => { CallCallback(result, showResult); }
        });
    }

    public void ShowRewarded( Action<AdvertisementShowResult> result )
    {
        Advertisement.Show(RewardedId, new ShowOptions
        {
            resultCallback = showResult => { CallCallback(result, showResult); }
        });
    }

    private static void CallCallback( Action<AdvertisementShowResult> callback, ShowResult showResult )
    {
        switch (showResult)
        {
            case ShowResult.Finished:
                callback(AdvertisementShowResult.Finished);
                break;
            case ShowResult.Skipped:
                callback(AdvertisementShowResult.Skipped);
                break;
            case ShowResult.Failed:
                callback(AdvertisementShowResult.Failed);
                break;
            // Any show result other than Finished, Skipped or Failed throws instead of being
            // reported to the caller.
            default:
                throw new NotImplementedException("Unknown unity advertisement show result! Value: " + showResult);
        }
    }
}
