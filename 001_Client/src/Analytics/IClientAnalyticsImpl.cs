using System.Collections.Generic;

namespace Client.Analytics
{
    /// <summary>
    /// Abstract object for sending events.
    /// </summary>
    public interface IClientAnalyticsImpl
    {
        /// <summary>
        /// Occurs when the General Interface sends a event.
        /// </summary>
        /// <param name="e">Event.</param>
        void OnEvent(AnalyticsData e);

        /// <summary>
        /// Occurs when the General Interface collects enough events to send to the server.
        /// </summary>
        /// <param name="events">Message Queue.</param>
        void SendBatchEvents(Queue<AnalyticsData> events);

        /// <summary>
        /// Sets user properties, one key and value per entry.
        /// </summary>
        void SetUserData(Dictionary<string, object> data);
        /// <summary>
        /// Increments numeric user properties by the given amounts.
        /// </summary>
        void IncUserDataVal(Dictionary<string, object> data);

        void LevelUp(int level, Dictionary<string, int> resources);
        void StartProgression(string id, ProgressionEventParams progressionParams);
        /// <summary>
        /// duration is passed alongside the id and progression parameters.
        /// </summary>
        void EndProgression(string id, ProgressionEventParams progressionParams, int duration);
        /// <summary>
        /// inAppPurchase marks the currency as bought rather than earned.
        /// </summary>
        void ResourceAccrual(int amount, string currencyName, bool inAppPurchase);
        /// <summary>
        /// Virtual purchase of purchaseAmount items at purchasePrice each in purchaseCurrency.
        /// </summary>
        void InAppPurchase(string purchaseId,
                            string purchaseType,
                            int purchaseAmount,
                            int purchasePrice,
                            string purchaseCurrency);
        /// <summary>
        /// Purchase with real money, identified by an ISO currency code.
        /// </summary>
        void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode);
        void SetUserId(string playerId);
    }
}
