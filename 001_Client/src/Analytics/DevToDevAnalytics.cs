/*
 * Forwards client analytics calls to the DevToDev SDK. The constructor stores the app id and
 * secret and initializes the SDK at once, but skips initialization when either value is null or
 * empty. Custom events have their parameters converted to SDK types. Events whose names appear in
 * the fixed tutorial list also report a numbered tutorial step. User data, level-up, currency and
 * purchase calls pass straight through, and progression parameters are mapped onto location
 * parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Client.Analytics
{
    public class DevToDevAnalytics : IClientAnalyticsImpl
    {
        private bool logEnabled;
        private string appId = "";
        private string secretKey = "";
        /// <summary>
        /// Hashes of the tutorial event names in step order. An event's index here plus one becomes
        /// the tutorial step number sent to the SDK.
        /// </summary>
        private int[] tutorialEventHashes = new int[] {
            "TutorSceneLoadingStart".GetHashCode(),
            "TutorialStart".GetHashCode(),
            "TutorialMovedToBush".GetHashCode(),
            "TutorialKilledFirstBot".GetHashCode(),
            "TutorialWeaponPickup".GetHashCode(),
            "TutorialKilledNextBots".GetHashCode(),
            "TutorialGrenadePickup".GetHashCode(),
            "TutorialFinish".GetHashCode()
        };

        public DevToDevAnalytics(string appId, string secretKey)
        {
            this.appId = appId;
            this.secretKey = secretKey;
            this.Init();
        }

        public void OnEvent(AnalyticsData e)
        {
            var p = this.GetEventParams(e);
            DevToDev.Analytics.CustomEvent(e.Name, p);
            // Events are matched by name hash. For example, TutorialMovedToBush is at index 2 and
            // reports step 3, while a name not in the list gives -1 and reports no step.
            int tutEvIdx = Array.IndexOf(tutorialEventHashes, e.Name.GetHashCode());
            if (tutEvIdx >= 0)
            {
                DevToDev.Analytics.Tutorial(tutEvIdx + 1);
            }
        }

        public void SendBatchEvents(Queue<AnalyticsData> events)
        {
        }

        public void SetUserId(string playerId)
        {
            DevToDev.Analytics.UserId = playerId;
        }

        private void Init()
        {
            if (this.logEnabled)
            {
                DevToDev.Analytics.SetActiveLog(true);
            }

            // Without both credentials the SDK stays uninitialized, although logging may already
            // have been switched on above.
            if (string.IsNullOrEmpty(this.appId) || string.IsNullOrEmpty(this.secretKey))
            {
                return;
            }

            DevToDev.Analytics.Initialize(this.appId, this.secretKey);
        }

        public void SetUserData(Dictionary<string, object> data)
        {
            DevToDev.Analytics.ActiveUser.SetUserData(data);
        }

        public void IncUserDataVal(Dictionary<string, object> data)
        {
            DevToDev.Analytics.ActiveUser.Increment(data);
        }

        public void LevelUp(int level, Dictionary<string, int> resources)
        {
            DevToDev.Analytics.LevelUp(level, resources);
        }

        public void StartProgression(string id, ProgressionEventParams progressionParams)
        {
            DevToDev.Analytics.StartProgressionEvent(id, this.GetLocationEventParams(progressionParams));
        }

        public void EndProgression(string id, ProgressionEventParams progressionParams, int duration)
        {
            DevToDev.Analytics.EndProgressionEvent(id, this.GetLocationEventParams(progressionParams));
        }

        public void ResourceAccrual(int amount, string resourceName, bool inAppPurchase)
        {
            // The purchase flag selects the accrual type: true records the amount as paid for and
            // false records it as earned.
            DevToDev.Analytics.CurrencyAccrual(amount, resourceName, inAppPurchase ? DevToDev.AccrualType.PAYMENT : DevToDev.AccrualType.EARNED);
        }

        public void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            DevToDev.Analytics.InAppPurchase(purchaseId, purchaseType, purchaseAmount, purchasePrice, purchaseCurrency);
        }

        public void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
            DevToDev.Analytics.RealPayment(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode);
        }

        /// <summary>
        /// Copies each event parameter according to its runtime type. Int, long, double and string
        /// values keep their type, a float is widened to double, and any other value is sent as its
        /// ToString text.
        /// </summary>
        private DevToDev.CustomEventParams GetEventParams(AnalyticsData gameEvent)
        {
            var p = new DevToDev.CustomEventParams();
            foreach (var param in gameEvent.Params)
            {
                if (param.Value is int iv)
                {
                    p.AddParam(param.Key, iv);
                }
                else if (param.Value is long lv)
                {
                    p.AddParam(param.Key, lv);
                }
                else if (param.Value is float fv)
                {
                    // Floats go through the double overload, so 1.5f arrives as 1.5.
                    p.AddParam(param.Key, (double)fv);
                }
                else if (param.Value is double dv)
                {
                    p.AddParam(param.Key, dv);
                }
                else if (param.Value is string sv)
                {
                    p.AddParam(param.Key, sv);
                }
                else
                {
                    p.AddParam(param.Key, param.Value.ToString());
                }
            }

            return p;
        }

        /// <summary>
        /// Builds SDK location parameters from the difficulty, earned rewards and success flag of a
        /// progression event.
        /// </summary>
        private DevToDev.LocationEventParams GetLocationEventParams(ProgressionEventParams progressionParams)
        {
            var p = new DevToDev.LocationEventParams();
            p.SetDifficulty(progressionParams.GetDifficulty());
            p.SetEarned(progressionParams.GetEarnedRewards());
            p.SetSuccessfulCompletion(progressionParams.GetSucessfulCompletion());

            return p;
        }
    }
}
