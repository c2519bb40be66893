/*
 * Forwards analytics calls to every registered IClientAnalyticsImpl and batches generic events.
 * SendEvent passes each event to the implementations at once and also queues it. Update, once
 * Start has cleared the pause flag, hands the whole queue to each implementation at most every 30
 * seconds and then empties it. One lock, shared by SendEvent and Update, guards the queue and the
 * implementation list while they are walked. Progression tracking allows one open progression at a
 * time, timed with Time.time. Mismatched start or end calls are reported as ProgressionError
 * events before the state is corrected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Client.Analytics
{
    /// <summary>
    /// Builder for progression details. Because it is a struct, each setter changes this copy and
    /// returns a copy, so chained calls work but the returned value is what must be passed on. The
    /// default value has completion false, difficulty 0 and no rewards.
    /// </summary>
    public struct ProgressionEventParams
    {
        private bool successfulCompletion;
        private Dictionary<string, int> earnedRewards;
        private int difficulty;

        public ProgressionEventParams SetEarned(Dictionary<string, int> rewards)
        {
            earnedRewards = rewards;
            return this;
        }

        public ProgressionEventParams SetSuccessfulCompletion(bool successful)
        {
            successfulCompletion = successful;
            return this;
        }

        public ProgressionEventParams SetDifficulty(int difficulty)
        {
            this.difficulty = difficulty;
            return this;
        }

        public bool GetSucessfulCompletion()
        {
            return successfulCompletion;
        }

        /// <summary>
        /// A null reward map comes back as a new empty dictionary on each call.
        /// </summary>
        public Dictionary<string, int> GetEarnedRewards()
        {
            return earnedRewards ?? new Dictionary<string, int>();
        }

        public int GetDifficulty()
        {
            return difficulty;
        }

        public override string ToString()
        {
            var res = string.Format("Successful completion: {0}\nDifficulty: {1}\nEarned rewards:\n",
                successfulCompletion.ToString(), difficulty.ToString());
            // With no reward map, the text ends at the "Earned rewards:" header.
            if (earnedRewards != null)
            {
                foreach (var reward in earnedRewards)
                {
                    res = string.Format("{0} {1}: {2}\n", res, reward.Key, reward.Value.ToString());
                }
            }
            
            return res;
        }
    }
    public class ClientAnalytics
    {
        /// <summary>
        /// PlayerPrefs key holding the last level passed to LevelUp.
        /// </summary>
        private const string lastLevelUpKey = "LastLevelUpAnalytics";
        private const int UpdateTimeSeconds = 30;
        private Queue<AnalyticsData> events = new Queue<AnalyticsData>();
        private DateTime nextSendTime;
        /// <summary>
        /// Starts true, so queued events stay queued until Start is called.
        /// </summary>
        private bool pause = true;

        public bool ProgressionStarted { get; private set; }
        public ProgressionLocation CurProgressionLocation { get; private set; }
        private float progressionStartTime;
        private List<IClientAnalyticsImpl> analyticsImpls = new List<IClientAnalyticsImpl>();

        private object LockObject = new object();

        public void AddClientAnalytics(IClientAnalyticsImpl impl)
        {
            analyticsImpls.Add(impl);
        }
        
        public void ClearImplementors()
        {
            analyticsImpls.Clear();
        }

        public void Start()
        {
            pause = false;
        }

        public void Stop()
        {
            pause = true;
        }

        public void SendEvent(AnalyticsData e)
        {
            // Once 128 events are waiting, new ones are dropped without reaching any
            // implementation. Otherwise every implementation sees the event immediately and the
            // queue keeps it for the next batch.
            if (events.Count < 128)
            {
                lock (LockObject)
                {
                    foreach (var analytics in analyticsImpls)
                    {
                        analytics.OnEvent(e);
                    }
                    events.Enqueue(e);
                }
            }
        }

        public void SetUserData(Dictionary<string, object> data)
        {
            foreach (var analytics in analyticsImpls)
            {
                analytics.SetUserData(data);
            }
        }

        public void IncUserDataVal(Dictionary<string, object> data)
        {
            foreach (var analytics in analyticsImpls)
            {
                analytics.IncUserDataVal(data);
            }
        }

        public void StartProgression(ProgressionLocation location, ProgressionEventParams progressionParams)
        {
            // A second start while a progression is open closes the open one first: a warning, a
            // ProgressionError event with the reason, then EndProgression with completion false
            // for the old location. That clears ProgressionStarted before the new progression is
            // set up.
            if (ProgressionStarted)
            {
                var reason = String.Format(
                    "Start progression called but last progression wasn't finished! Current progression location: {0}, new progression location: {1}. Current progression will be finished with completion 'false'",
                    CurProgressionLocation.ToString(), location.ToString());
                Debug.LogWarning(reason);
                AnalyticsData errorEvent = new AnalyticsData("ProgressionError").AddParam("Reason", reason);
                SendEvent(errorEvent);
                ProgressionLocation location1 = CurProgressionLocation;
                {
                    ProgressionEventParams progressionParams1 = new ProgressionEventParams();
                    EndProgression(location1, progressionParams1.SetSuccessfulCompletion(false));
                }
            }
            
            string locationStr = location.ToString();
            // Start time for the duration that EndProgression reports.
            progressionStartTime = Time.time;

            foreach (var analytics in analyticsImpls)
            {
                analytics.StartProgression(locationStr, progressionParams);
            }

            ProgressionStarted = true;
            CurProgressionLocation = location;
        }

        public void EndProgression(ProgressionLocation location, ProgressionEventParams locationParams)
        {
            if (!ProgressionStarted)
            {
                string reason = "End progression called but it wasn't started.";
                Debug.LogWarning(reason);
                AnalyticsData errorEvent = new AnalyticsData("ProgressionError").AddParam("Reason", reason);
                SendEvent(errorEvent);
                return;
            }
            
            // On a location mismatch the open progression is still closed. Its timer is reset, so
            // the reported duration is 0, and the caller's params are replaced by an unsuccessful
            // default. The report always names the current location, not the one passed in.
            if (location != CurProgressionLocation)
            {
                string reason = String.Format(
                    "End progression called for location {0} but current location is {1}. Location params will be reseted.",
                    location.ToString(), CurProgressionLocation.ToString());
                Debug.LogWarning(reason);
                AnalyticsData errorEvent = new AnalyticsData("ProgressionError").AddParam("Reason", reason);
                SendEvent(errorEvent);
                progressionStartTime = Time.time;
                ProgressionEventParams progressionParams = new ProgressionEventParams();
                locationParams = progressionParams.SetSuccessfulCompletion(false);
            }
            
            ProgressionStarted = false;
            var curLocationStr = CurProgressionLocation.ToString();
            // Truncated to whole seconds: 12.8 seconds elapsed reports 12.
            var progressionTimeSeconds = (int) (Time.time - progressionStartTime);
            foreach (var analytics in analyticsImpls)
            {
                analytics.EndProgression(curLocationStr, locationParams, progressionTimeSeconds);
            }
        }

        public void LevelUp(int level, Dictionary<string, int> resources)
        {
            PlayerPrefs.SetInt(lastLevelUpKey, level);
            foreach (var analytics in analyticsImpls)
            {
                analytics.LevelUp(level, resources);
            }
        }

        public int GetLastLevelUp()
        {
            int lastLevelUp = PlayerPrefs.GetInt(lastLevelUpKey);
            // Values below 2 come back as -1. This includes a missing key, which
            // PlayerPrefs.GetInt reads as 0. A stored 5 returns 5.
            if (lastLevelUp < 2)
                lastLevelUp = -1;
            return lastLevelUp;
        }

        public void ResourceAccrual(int amount, string resourceName, bool inAppPurchase)
        {
            // Negative amounts are ignored; zero is still forwarded.
            if (amount < 0) return;
            foreach (var analytics in analyticsImpls)
            {
                analytics.ResourceAccrual(amount, resourceName, inAppPurchase);
            }
        }
        
        public void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount,
            int purchasePrice, string purchaseCurrency)
        {
            foreach (var analytics in analyticsImpls)
            {
                analytics.InAppPurchase(purchaseId, purchaseType, purchaseAmount, purchasePrice, purchaseCurrency);
            }
        }
        
        public void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
            foreach (var analytics in analyticsImpls)
            {
                analytics.RealPayment(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode);
            }
        }

        public void SetUserId(string playerId)
        {
            foreach (var analytics in analyticsImpls)
            {
                analytics.SetUserId(playerId);
            }
        }

        public void Update()
        {
            // nextSendTime starts at DateTime's default minimum, so the first unpaused call sends.
            if (pause || DateTime.Now < nextSendTime)
                return;
            // The next send time is set before the queue is checked, so an empty queue also waits
            // another 30 seconds.
            nextSendTime = DateTime.Now.AddSeconds(UpdateTimeSeconds);
            lock (LockObject)
            {
                if (events.Any())
                {
                    foreach (var analytics in analyticsImpls)
                    {
                        // Every implementation receives the same Queue object, which is cleared as
                        // soon as all of them return.
                        analytics.SendBatchEvents(events);
                    }
                    events.Clear();
                }
            }
        }
    }
}
