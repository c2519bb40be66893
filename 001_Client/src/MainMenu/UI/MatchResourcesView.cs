/*
 * Shows a match's parts and anomalies rewards by passing each amount to its own MatchResourceItem.
 */
using UnityEngine;

namespace Client.MainMenu.UI
{
    internal class MatchResourcesView : MonoBehaviour
    {
        [SerializeField] private MatchResourceItem partsItem;
        [SerializeField] private MatchResourceItem anomaliesItem;

        public void SetPartsAmount(int amount)
        {
            SetItem(partsItem, amount);
        }
        
        public void SetAnomaliesAmount(int amount)
        {
            SetItem(anomaliesItem, amount);
        }

        private void SetItem(MatchResourceItem item, int amount)
        {
            item.SetAmount(amount);
        }
    }
}
