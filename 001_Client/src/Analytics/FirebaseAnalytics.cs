/*
 * Sends client analytics to Firebase Analytics once Firebase reports that its dependencies are
 * available. The constructor starts an asynchronous dependency check and stores its result in
 * dependencyStatus. Each logging method wraps its work in a closure and passes it to
 * InvokeOnDependencyAvailable. That method enqueues the closure and, if the status is Available,
 * drains the whole queue in arrival order. Progression, level-up and currency calls map onto
 * Firebase's predefined events. Custom events keep their own names, and tutorial start or finish
 * names also trigger the predefined tutorial events.
 */
using Firebase;
using Firebase.Analytics;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using FA = Firebase.Analytics.FirebaseAnalytics;

namespace Client.Analytics
{
    public class FirebaseAnalytics : IClientAnalyticsImpl
    {
        /// <summary>
        /// Closures waiting for Firebase to become usable. They run first-in first-out, so events
        /// keep the order in which they were called.
        /// </summary>
        private readonly Queue<Action> queuedActions = new Queue<Action>();
        /// <summary>
        /// Starts as UnavailableOther, so nothing is logged until the dependency check writes its
        /// real status.
        /// </summary>
        private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
        private int tutorStartEventNameHash = "TutorialStart".GetHashCode();
        private int tutorFinishedEventNameHash = "TutorialFinish".GetHashCode();

        public FirebaseAnalytics()
        {
            this.Init();
        }

        public void SetUserId(string id)
        {
            this.InvokeOnDependencyAvailable(() =>
            {
                FA.SetUserId(id);
            });
        }

        public void EndProgression(string id, ProgressionEventParams progressionParams, int duration)
        {
            this.InvokeOnDependencyAvailable(() =>
            {
                var paramsArray = this.GetParameters(progressionParams);
                // The two leading slots hold the level name and Duration. For example, two earned
                // rewards give four progression parameters and six parameters in total.
                var logParams = new Parameter[paramsArray.Length + 2];
                logParams[0] = new Parameter(FA.ParameterLevelName, id);
                logParams[1] = new Parameter("Duration", duration);
                Array.Copy(paramsArray, 0, logParams, 2, paramsArray.Length);
                FA.LogEvent(FA.EventLevelEnd, logParams);
            });
        }

        public void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            this.InvokeOnDependencyAvailable(() =>
            {
                Parameter[] parameters = new Parameter[3];
                parameters[0] = new Parameter(FA.ParameterItemName, purchaseId);
                parameters[1] = new Parameter(FA.ParameterVirtualCurrencyName, purchaseCurrency);
                // The logged value is price times amount: buying 3 at a price of 50 logs 150. The
                // product is computed as an int and then widened to long.
                parameters[2] = new Parameter(FA.ParameterValue, (long)(purchasePrice * purchaseAmount));
                FA.LogEvent(FA.EventSpendVirtualCurrency, parameters);
                // The purchase is also logged as a custom InAppVirtualPurchase event with all five
                // arguments. OnEvent queues it and drains the queue straight away, because the
                // status is already Available when this closure runs.
                this.OnEvent(new AnalyticsData("InAppVirtualPurchase")
                                .AddParam("purchaseId", purchaseId)
                                .AddParam("purchaseType", purchaseType)
                                .AddParam("purchaseAmount", purchaseAmount)
                                .AddParam("purchasePrice", purchasePrice)
                                .AddParam("purchaseCurrency", purchaseCurrency));
            });
        }

        public void IncUserDataVal(Dictionary<string, object> data)
        {
        }

        public void LevelUp(int level, Dictionary<string, int> resources)
        {
            this.InvokeOnDependencyAvailable(() =>
            {
                // One slot holds the level and one slot is added per resource. Each resource
                // parameter is named after its key with an Amount suffix, so Gold becomes
                // GoldAmount.
                var logParams = new Parameter[resources.Count + 1];
                logParams[0] = new Parameter(FA.ParameterLevel, level);
                int idx = 1;
                foreach (var resource in resources)
                {
                    logParams[idx++] = new Parameter(resource.Key + "Amount", resource.Value);
                }

                FA.LogEvent(FA.EventLevelUp, logParams);
            });
        }

        public void OnEvent(AnalyticsData e)
        {
            this.InvokeOnDependencyAvailable(() =>
            {
                var p = this.GetParameters(e);
                FA.LogEvent(e.Name, p);
                // The custom event is always logged under its own name. A tutorial start or finish
                // name additionally logs the predefined begin or complete event, with no
                // parameters.
                if (e.Name.GetHashCode() == tutorStartEventNameHash)
                {
                    FA.LogEvent(FA.EventTutorialBegin);
                }
                else if (e.Name.GetHashCode() == tutorFinishedEventNameHash)
                {
                    FA.LogEvent(FA.EventTutorialComplete);
                }
            });
        }

        public void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
        }

        public void ResourceAccrual(int amount, string currencyName, bool inAppPurchase)
        {
            this.InvokeOnDependencyAvailable(() =>
            {
                Parameter[] parameters = new Parameter[3];
                parameters[0] = new Parameter(FA.ParameterVirtualCurrencyName, currencyName);
                parameters[1] = new Parameter(FA.ParameterValue, amount);
                // The flag is sent as a number: 1 for true, 0 for false.
                parameters[2] = new Parameter("IsInAppPurchase", Convert.ToInt64(inAppPurchase));
                FA.LogEvent(FA.EventEarnVirtualCurrency, parameters);
            });
        }

        public void SendBatchEvents(Queue<AnalyticsData> events)
        {
        }

        public void SetUserData(Dictionary<string, object> data)
        {
            foreach (var pair in data)
            {
                // A pair with a null key or null value produces a warning and is skipped. Each
                // valid pair is queued separately and sent as text through ToString.
                if (pair.Key == null || pair.Value == null)
                {
                    Debug.LogWarning("INVALID USER DATA IN ANALYTICS! PAIR: " + pair.Key + " VALUE: " + pair.Value);
                }
                else
                {
                    this.InvokeOnDependencyAvailable(() => { FA.SetUserProperty(pair.Key, pair.Value.ToString()); });
                }
            }
        }

        public void StartProgression(string id, ProgressionEventParams progressionParams)
        {
            this.InvokeOnDependencyAvailable(() =>
            {
                var paramsArray = this.GetParameters(progressionParams);
                var logParams = new Parameter[paramsArray.Length + 1];
                logParams[0] = new Parameter(FA.ParameterLevelName, id);
                Array.Copy(paramsArray, 0, logParams, 1, paramsArray.Length);
                FA.LogEvent(FA.EventLevelStart, logParams);
            });
        }

        private void Init()
        {
            try
            {
                // The continuation only records the resulting status and does not flush the queue.
                // Queued work therefore waits for the next call that finds the status Available.
                FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
                {
                    return dependencyStatus = task.Result;
                });
            }
            catch (DllNotFoundException e)
            {
                Debug.LogWarning(e);
            }
        }

        /// <summary>
        /// Converts parameters by runtime type, keeping int, long, float, double and string values
        /// and sending anything else as ToString text. The resulting array matches Params in count
        /// and order.
        /// </summary>
        private Parameter[] GetParameters(AnalyticsData data)
        {
            Parameter[] parameters = new Parameter[data.Params.Count];
            int i = 0;
            foreach (var p in data.Params)
            {
                if (p.Value is int iv)
                {
                    parameters[i] = new Parameter(p.Key, iv);
                }
                else if (p.Value is long lv)
                {
                    parameters[i] = new Parameter(p.Key, lv);
                }
                else if (p.Value is float fv)
                {
                    parameters[i] = new Parameter(p.Key, fv);
                }
                else if (p.Value is double dv)
                {
                    parameters[i] = new Parameter(p.Key, dv);
                }
                else if (p.Value is string sv)
                {
                    parameters[i] = new Parameter(p.Key, sv);
                }
                else
                {
                    parameters[i] = new Parameter(p.Key, p.Value.ToString());
                }

                i++;
            }

            return parameters;
        }

        /// <summary>
        /// Earned rewards come first, followed by Difficulty and the success flag as 1 or 0, so the
        /// array holds the reward count plus two.
        /// </summary>
        private Parameter[] GetParameters(ProgressionEventParams p)
        {
            var earned = p.GetEarnedRewards();
            var difficulty = p.GetDifficulty();
            var successfulCompletion = p.GetSucessfulCompletion();
            Parameter[] parameters = new Parameter[earned.Count + 2];
            int i = 0;
            foreach (var pair in earned)
            {
                parameters[i++] = new Parameter(pair.Key, pair.Value);
            }

            parameters[i++] = new Parameter("Difficulty", difficulty);
            parameters[i++] = new Parameter(FA.ParameterSuccess, Convert.ToInt64(successfulCompletion));
            return parameters;
        }

        /// <summary>
        /// The new action is always enqueued first, so once the status is Available, older queued
        /// work runs before it.
        /// </summary>
        private void InvokeOnDependencyAvailable(Action action)
        {
            this.queuedActions.Enqueue(action);
            if (dependencyStatus == DependencyStatus.Available)
            {
                while (queuedActions.Count > 0)
                {
                    queuedActions.Dequeue().Invoke();
                }
            }
        }
    }
}
