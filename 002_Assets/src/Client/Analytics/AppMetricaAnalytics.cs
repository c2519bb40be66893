/*
 * Forwards the client's analytics calls to the AppMetrica SDK through the shared
 * AppMetrica.Instance. Gameplay events are flattened into string-keyed parameter dictionaries and
 * reported under fixed or id-prefixed event names. User attributes go into one reused profile
 * object, which is reported after each update. Payments go through the revenue API rather than as
 * plain events.
 */
using Client;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Analytics
{
    public class AppMetricaAnalytics : IClientAnalyticsImpl
    {
        /// <summary>
        /// Reused across SetUserData calls rather than rebuilt for each one.
        /// </summary>
        private YandexAppMetricaUserProfile userProfile = new YandexAppMetricaUserProfile();

        public AppMetricaAnalytics(string apiKey)
        {
            Init(apiKey);
        }

        /// <summary>
        /// Events with no parameters take the name-only overload, so an empty dictionary is never
        /// sent.
        /// </summary>
        public void OnEvent(AnalyticsData e)
        {
            if (e.Params.Count > 0)
            {
                AppMetrica.Instance.ReportEvent(e.Name, e.Params);
            }
            else
            {
                AppMetrica.Instance.ReportEvent(e.Name);
            }
        }

        public void SendBatchEvents(Queue<AnalyticsData> events) { }

        public void SetUserId(string playerId)
        {
            AppMetrica.Instance.SetUserProfileID(playerId);
        }

        private void Init(string apiKey)
        {
            userProfile = new YandexAppMetricaUserProfile();
        }

        /// <summary>
        /// Each pair is applied to the profile, and the profile is reported once after the loop.
        /// </summary>
        public void SetUserData(Dictionary<string, object> data)
        {
            // Type checks match the exact boxed type. For example, {"level": 5, "vip": true} gives
            // a number attribute of 5 and a string attribute of "True".
            foreach (var pair in data)
            {
                if (pair.Value is int intValue)
                {
                    userProfile.Apply(new YandexAppMetricaNumberAttribute(pair.Key).WithValue(intValue));
                }
                else if (pair.Value is long longValue)
                {
                    userProfile.Apply(new YandexAppMetricaNumberAttribute(pair.Key).WithValue(longValue));
                }
                else if (pair.Value is float floatValue)
                {
                    userProfile.Apply(new YandexAppMetricaNumberAttribute(pair.Key).WithValue(floatValue));
                }
                else if (pair.Value is double doubleValue)
                {
                    userProfile.Apply(new YandexAppMetricaNumberAttribute(pair.Key).WithValue(doubleValue));
                }
                else if (pair.Value is string strValue)
                {
                    userProfile.Apply(new YandexAppMetricaStringAttribute(pair.Key).WithValue(strValue));
                }
                else
                {
                    // Covers every other type, such as bool, short or decimal. A null value passes
                    // a null string to WithValue.
                    userProfile.Apply(new YandexAppMetricaStringAttribute(pair.Key).WithValue(pair.Value?.ToString()));
                }
            }

            AppMetrica.Instance.ReportUserProfile(userProfile);
        }

        public void IncUserDataVal(Dictionary<string, object> data) { }

        public void LevelUp(int level, Dictionary<string, int> resources)
        {
            // The int resource counts are copied into an object-valued dictionary, which is the
            // parameter shape every ReportEvent call in this class uses.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            foreach (var resource in resources)
            {
                parameters[resource.Key] = resource.Value;
            }
            AppMetrica.Instance.ReportEvent("LevelUp", parameters);
        }

        /// <summary>
        /// The event name joins the prefix and id, so id "forest" reports "start_forest".
        /// EndProgression reports "end_forest" with the same three parameters.
        /// </summary>
        public void StartProgression(string id, ProgressionEventParams progressionParams)
        {
            AppMetrica.Instance.ReportEvent("start_" + id, GetLocationEventParams(progressionParams));
        }

        public void EndProgression(string id, ProgressionEventParams progressionParams, int duration)
        {
            AppMetrica.Instance.ReportEvent("end_" + id, GetLocationEventParams(progressionParams));
        }

        /// <summary>
        /// Each call reports one event carrying the amount, the resource name and the purchase flag
        /// as parameters.
        /// </summary>
        public void ResourceAccrual(int amount, string resourceName, bool inAppPurchase)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["amount"] = amount;
            parameters["resourceName"] = resourceName;
            parameters["inAppPurchase"] = inAppPurchase;
            AppMetrica.Instance.ReportEvent("resourceAccural", parameters);
        }

        public void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["purchaseId"] = purchaseId;
            parameters["purchaseType"] = purchaseType;
            parameters["purchaseAmount"] = purchaseAmount;
            parameters["purchasePrice"] = purchasePrice;
            parameters["purchaseCurrency"] = purchaseCurrency;
            AppMetrica.Instance.ReportEvent("inAppPurchase", parameters);
        }

        public void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
            // Price and currency code go into the constructor. paymentId travels as the payload
            // and inAppName as the product id.
            YandexAppMetricaRevenue revenue = new YandexAppMetricaRevenue(inAppPrice, inAppCurrencyISOCode)
            {
                Payload = paymentId,
                ProductID = inAppName
            };
            AppMetrica.Instance.ReportRevenue(revenue);
        }

        /// <summary>
        /// Builds the difficulty, earned-rewards and completion parameters shared by the start and
        /// end progression events.
        /// </summary>
        private Dictionary<string, object> GetLocationEventParams(ProgressionEventParams progressionParams)
        {
            return new Dictionary<string, object>
            {
                ["difficulty"] = progressionParams.GetDifficulty(),
                ["earned"] = progressionParams.GetEarnedRewards(),
                ["successfulcompletion"] = progressionParams.GetSucessfulCompletion()
            };
        }
    }
}
