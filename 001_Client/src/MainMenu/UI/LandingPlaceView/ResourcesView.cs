/*
 * Forwards the parts and anomalies resource values to their two ResourceView children. Both public
 * methods pass their arguments unchanged through SetResource to ResourceView.Set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.LandingPlaceView
{
    class ResourcesView : MonoBehaviour
    {
        [SerializeField] ResourceView partsResource;
        [SerializeField] ResourceView anomaliesResource;

        public void SetPartsResource(int curAmount, int maxAmount, int restorationSpeed, DateTime updateTime)
        {
            SetResource(partsResource, curAmount, maxAmount, restorationSpeed, updateTime);
        }

        public void SetAnomaliesResource(int curAmount, int maxAmount, int restorationSpeed, DateTime restoredTime)
        {
            SetResource(anomaliesResource, curAmount, maxAmount, restorationSpeed, restoredTime);
        }

        /// <summary>
        /// ResourceView.Set only records the values and starts its timer, so the shown amounts
        /// change on that view's next tick.
        /// </summary>
        void SetResource(ResourceView res, int curAmount, int maxAmount, int restorationSpeed, DateTime updateTime)
        {
            res.Set(curAmount, maxAmount, restorationSpeed, updateTime);
        }
    }
}
