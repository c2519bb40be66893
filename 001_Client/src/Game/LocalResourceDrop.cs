/*
 * Tracks how many anomalies and parts the local player has gathered in a match and rolls how much
 * each pickup yields. Caps start at 100 and are replaced by the local client's anomaliesAmount and
 * partsAmount the first time a max getter finds either nonzero; until then each getter call
 * retries. PickUpResource rolls from the settings range for the item, clips the roll to the
 * remaining allowance and adds it to the matching counter.
 */
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    internal class LocalResourceDrop
    {
        internal int GatheredAnomaliesCount { get; private set; }
        internal int GatheredPartsCount { get; private set; }

        private bool resourcesMaxAmountInited;
        private int maxAnomaliesAmount = 100;
        private int maxPartsAmount = 100;

        private GameManager gameManager;

        public LocalResourceDrop(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }     

        /// <summary>
        /// Remaining allowance is cap minus gathered; any other item id is unlimited and gets
        /// int.MaxValue. This reads the caps directly, so it uses the default 100 until a max
        /// getter has run Init.
        /// </summary>
        internal int GetLocalResourceAmount(int itemId)
        {
            if (itemId == gameManager.ItemManager.AnomalyItemId)
                return maxAnomaliesAmount - GatheredAnomaliesCount;

            if (itemId == gameManager.ItemManager.PartItemId)
                return maxPartsAmount - GatheredPartsCount;

            return int.MaxValue;
        }

        internal int GetMaxAnomaliesAmount()
        {
            if (!resourcesMaxAmountInited)
                Init();

            return maxAnomaliesAmount;
        }

        internal int GetMaxPartsAmount()
        {
            if (!resourcesMaxAmountInited)
                Init();

            return maxPartsAmount;
        }

        internal int PickUpResource(int itemId)
        {            
            var dropRange = GetLocalResourceDropSettings(itemId);
            var maxAmount = GetLocalResourceAmount(itemId);

            //рэндомный диапазон int от min до max НЕ включительно ! (поэтому в Settings их 2 вместо min и max)
            int count = (int)UnityEngine.Random.Range(dropRange.x, dropRange.y);

            // The float roll was truncated toward zero above; here it is clipped. Example: a roll
            // of 3.6 gives 3, and with 2 left under the cap the count becomes 2. An item with no
            // drop settings has the range (0, 0) and yields 0.
            count = Mathf.Min(count, maxAmount);

            if (itemId == gameManager.ItemManager.AnomalyItemId)
                GatheredAnomaliesCount += count;
            else if (itemId == gameManager.ItemManager.PartItemId)
                GatheredPartsCount += count;

            return count;
        }

        private Vector2 GetLocalResourceDropSettings(int itemId)
        {
            if (itemId == gameManager.ItemManager.AnomalyItemId)
                return Settings.Instance.anomalyDropSettings;

            if (itemId == gameManager.ItemManager.PartItemId)
                return Settings.Instance.partDropSettings;

            return default(Vector2);
        }

        private void Init()
        {
            var lClient = gameManager.LocalClient;
            // A missing client or both amounts zero leaves the flag unset, so the next getter call
            // tries again; if only one amount is zero, that cap becomes zero.
            if (lClient == null || (lClient.anomaliesAmount == 0 && lClient.partsAmount == 0))
                return;

            maxAnomaliesAmount = lClient.anomaliesAmount;
            maxPartsAmount = lClient.partsAmount;

            resourcesMaxAmountInited = true;
        }
    } 
}
