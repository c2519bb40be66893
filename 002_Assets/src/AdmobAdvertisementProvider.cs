/*
 * Wraps the AdMob rewarded-video SDK as an advertisement provider for the game's Main class. SDK
 * event handlers do not act directly: they push small actions onto a shared queue, which Update
 * runs each frame under the queue's lock. Update also counts down a reload timer and requests a
 * new video once it expires, if the device has network access. After a failed load or a closed
 * video, a queued action picks a longer delay as failures pile up. ShowRewarded stores one pending
 * callback, and the first queued result action consumes it.
 */
using System;
using System.Collections.Generic;
using Client;
using Client.Advertisements;
using GoogleMobileAds.Api;
using UnityEngine;

public sealed class AdmobAdvertisementProvider : MonoBehaviour, IAdvertisementProvider
{
    private const string AppId = "YOUR_ADMOB_APP_ID";
    private const string RewardUnitId = "YOUR_ADMOB_REWARDED_UNIT_ID";

    /// <summary>
    /// Handlers enqueue work here and Update runs it, so results and reload requests are handled
    /// inside Update; every access takes the lock on this queue.
    /// </summary>
    private readonly Queue<Action> actionQueue = new Queue<Action>();

    private RewardBasedVideoAd rewardBasedVideo;
    /// <summary>
    /// Seconds until the next load request, counted down in Update; -1 means no request is pending,
    /// and the initial 0.5 triggers the first load shortly after start.
    /// </summary>
    private float rewardVideoRequestTime = 0.5f;

    /// <summary>
    /// Non-null while a rewarded show is in progress; it is cleared before being invoked so each
    /// show reports exactly once.
    /// </summary>
    private Action<AdvertisementShowResult> rewardAdCallback;

    /// <summary>
    /// Consecutive load failures, reset on a successful load; used both for analytics and to choose
    /// the retry delay.
    /// </summary>
    private int rewardVideoLoadAttemptFailed;
    /// <summary>
    /// Marks a failure streak so the failure event is reported only once per streak and the
    /// eventual success can report the attempt count.
    /// </summary>
    private bool videoLoadingFailed;

    public bool IsUnrewardedAvailable => false;
    public bool IsRewardedAvailable => rewardBasedVideo.IsLoaded();

    private void Start()
    {
        MobileAds.Initialize(AppId);
        this.rewardBasedVideo = RewardBasedVideoAd.Instance;
        this.rewardBasedVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
        this.rewardBasedVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
        this.rewardBasedVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
        this.rewardBasedVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
        Main.InitAdvertisementProvider(this);
    }

    /// <summary>
    /// Enqueues rather than setting the timer directly, so the delay is chosen and written only
    /// from Update.
    /// </summary>
    private void RequestRewardBasedVideo()
    {
        lock (this.actionQueue)
        {
            this.actionQueue.Enqueue(this.ProcessRewardLoadRequest);
        }
    }

    private void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        if (this.videoLoadingFailed)
        {
            Main.SendAdvertisementBehaviourAnalytics("rewardVideoLoaded",
                "try: " + this.rewardVideoLoadAttemptFailed);
            this.videoLoadingFailed = false;
        }

        System.Threading.Interlocked.Exchange(ref this.rewardVideoLoadAttemptFailed, 0);
    }

    private void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        var failedCount = System.Threading.Interlocked.Increment(ref this.rewardVideoLoadAttemptFailed);
        if (!this.videoLoadingFailed)
        {
            Main.SendAdvertisementBehaviourAnalytics("rewardVideoFailedToLoad",
                args.Message + " try: " + failedCount);
        }

        this.videoLoadingFailed = true;
        // Every failure schedules another attempt, so loading retries indefinitely with the
        // backoff in ProcessRewardLoadRequest.
        this.RequestRewardBasedVideo();
    }

    private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        Main.SendAdvertisementBehaviourAnalytics("rewardVideoClosed", null);
        // The reload request is queued before the Skipped result; if the Rewarded handler already
        // queued Finished, that action clears the callback first and this Skipped action then does
        // nothing.
        this.RequestRewardBasedVideo();
        lock (this.actionQueue)
        {
            this.actionQueue.Enqueue(this.ProcessRewardedResultSkipped);
        }
    }

    private void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        Main.SendAdvertisementBehaviourAnalytics("videoRewarded", null);
        lock (this.actionQueue)
        {
            this.actionQueue.Enqueue(this.ProcessRewardedResultFinished);
        }
    }

    public void ShowUnrewarded(Action<AdvertisementShowResult> result)
    {
        result(AdvertisementShowResult.Unavailable);
    }

    public void ShowRewarded(Action<AdvertisementShowResult> result)
    {
        // A second show while one is pending is refused with Failed rather than replacing the
        // stored callback.
        if (this.rewardAdCallback != null)
        {
            Debug.LogError("Could not show rewarded ad! Already in progress!");
            result(AdvertisementShowResult.Failed);
            return;
        }

        if (!this.IsRewardedAvailable)
        {
            result(AdvertisementShowResult.Unavailable);
            return;
        }

        this.rewardAdCallback = result;
        this.rewardBasedVideo.Show();
    }

    private void ProcessRewardedResultFinished()
    {
        if (this.rewardAdCallback == null)
        {
            return;
        }

        var callback = this.rewardAdCallback;
        this.rewardAdCallback = null;
        callback(AdvertisementShowResult.Finished);
    }

    private void ProcessRewardedResultSkipped()
    {
        if (this.rewardAdCallback == null)
        {
            return;
        }

        var callback = this.rewardAdCallback;
        this.rewardAdCallback = null;
        callback(AdvertisementShowResult.Skipped);
    }

    private void ProcessRewardLoadRequest()
    {
        // Backoff by failure count: up to 3 failures wait 2 s, 4–10 wait 5 s, and 11 or more wait
        // 8 s.
        if (this.rewardVideoLoadAttemptFailed > 10)
        {
            this.rewardVideoRequestTime = 8;
        }
        else if (this.rewardVideoLoadAttemptFailed > 3)
        {
            this.rewardVideoRequestTime = 5;
        }
        else
        {
            this.rewardVideoRequestTime = 2;
        }
    }

    private void Update()
    {
        lock (this.actionQueue)
        {
            while (this.actionQueue.Count > 0)
            {
                this.actionQueue.Dequeue()();
            }
        }

        // Only a non-negative timer counts down, so after a request is sent (-1) nothing happens
        // until a handler queues a new delay.
        if (this.rewardVideoRequestTime >= 0)
        {
            this.rewardVideoRequestTime -= Time.unscaledDeltaTime;

            if (this.rewardVideoRequestTime <= 0 && Application.internetReachability != NetworkReachability.NotReachable)
            {
                this.rewardVideoRequestTime = -1;
                Main.SendAdvertisementBehaviourAnalytics( "requestRewardVideo", null);
                AdRequest request = new AdRequest.Builder().Build();
                this.rewardBasedVideo.LoadAd(request, RewardUnitId );
            }
            else if (this.rewardVideoRequestTime <= 0)
            {
                // Offline, the timer is held at 0 rather than going idle, so the load is retried
                // every frame until the network returns.
                this.rewardVideoRequestTime = 0;
            }
        }
    }
}
