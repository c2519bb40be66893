/*
 * Shows the energy-drink virtual goods as pooled item objects inside a layout, and re-raises their
 * button clicks as this component's own events. SetVirtualGoods accepts a new goods info only when
 * its version changes, keeps the goods sorted by cost and marks the configuration as changed.
 * Refresh then rebuilds the items, but does nothing when the configuration is unchanged and the
 * items are already filled. The ads availability time is stored so that items activated by a later
 * Refresh also get it, and Clear sends all items back to the pool so that the next Refresh fills
 * them again.
 */
using System;
using System.Linq;
using Client.Collections;
using Client.Lobby;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.EnergyDrinks
{
    class EnergyDrinkItemsFiller : MonoBehaviour
    {
        [SerializeField] EnergyDrinkObj objPrefab;
        [SerializeField] Layout layout;

        /// <summary>
        /// Empty until the first accepted SetVirtualGoods, so a Refresh before that activates no
        /// items.
        /// </summary>
        VirtualGoodInfo[] vGoods = new VirtualGoodInfo[0];
        /// <summary>
        /// Version of the last accepted goods info. It starts at 0, so a goods info whose Version
        /// is 0 is ignored until another version arrives.
        /// </summary>
        int vGoodsVer = 0;
        /// <summary>
        /// Kept here so that Refresh can hand it to each item it activates. It stays
        /// DateTime.MaxValue until SetAdsRewardAvailableTime supplies a different value.
        /// </summary>
        DateTime adsAvailableTime = DateTime.MaxValue;

        /// <summary>
        /// Created lazily by InitObjsStorage on the first Refresh. SetAdsRewardAvailableTime and
        /// Clear run before that point, so they must handle null.
        /// </summary>
        UnityObjectsStorage<EnergyDrinkObj> itemObjects; // pool
        bool configChanged;

        public bool IsFilled { get; private set; }

        public event Action<VirtualGoodInfo> OnPurchaseClick;
        public event Action<VirtualGoodInfo> OnUseClick;
        public event Action OnShowAdsClick;

        internal void SetVirtualGoods(VirtualGoodsInfo vGoodsInfo)
        {
            // A null info or an unchanged version returns early, so repeated calls with the same
            // info never force a rebuild.
            if (vGoodsInfo == null || vGoodsVer == vGoodsInfo.Version)
                return;

            vGoodsVer = vGoodsInfo.Version;
            // Sorted ascending by soft currency cost, so the cheapest drink is laid out first.
            vGoods = vGoodsInfo.GetVirtualGoods(VirtualGoodInfo.Tags.energyDrink)
                .OrderBy(vGood => vGood.softCurrencyCost)
                .ToArray();
            configChanged = true;
        }

        internal void Refresh()
        {
            // The early exit needs both conditions. After Clear, IsFilled is false, so the same
            // goods are rebuilt even without a config change.
            if (!configChanged && IsFilled)
                return;

            InitObjsStorage();
            // Every active item goes back to the pool before items are re-added, so the active
            // count ends up equal to vGoods.Length.
            itemObjects.SetActiveObjectsCount(0);

            foreach (var vGood in vGoods)
            {
                itemObjects.AddActiveObject().SetVGood(vGood);
                // The object just added is the last active one, at index Count - 1.
                itemObjects[itemObjects.Count - 1].SetAdsAvailableTime(adsAvailableTime);
            }

            // Runs after all items have been parented under the layout by OnActiveObjectAdded.
            layout.Rebuild();

            IsFilled = true;
            configChanged = false;
        }

        internal void SetAdsRewardAvailableTime(DateTime dateTime)
        {
            if (dateTime == this.adsAvailableTime)
                return;

            this.adsAvailableTime = dateTime;

            // Before the first Refresh there are no items. The value stored above is applied when
            // they are created.
            if (itemObjects == null)
                return;

            for (int i = 0; i < itemObjects.Count; i++)
                itemObjects[i].SetAdsAvailableTime(dateTime);
        }

        internal void Clear()
        {
            if (itemObjects == null)
                return;

            itemObjects.SetActiveObjectsCount(0);
            IsFilled = false;
        }

        void InitObjsStorage()
        {
            if (this.itemObjects != null)
                return;

            // The handlers are attached once, when the storage is created. Attaching them in
            // Refresh would add duplicate handlers on every call.
            this.itemObjects = new UnityObjectsStorage<EnergyDrinkObj>(objPrefab);

            this.itemObjects.OnActiveObjectAdded += (obj) =>
            {
                obj.transform.SetParent(this.layout.transform, false);
                obj.gameObject.SetActive(true);
            };

            this.itemObjects.OnPlacedIntoPool += (obj) =>
            {
                obj.gameObject.SetActive(false);
                // Pooled objects are moved back under this component's own transform, out of the
                // layout.
                obj.transform.SetParent(transform, false);
            };

            this.itemObjects.OnObjectInstantiated += (obj) =>
            {
                // These handlers are attached once per instantiated object, not per activation.
                // Each click reads the good through GetVGood at click time, so a reused object
                // reports the good it currently holds.
                obj.OnPurchaseClick += () =>
                {
                    // A click is dropped when the item's good is not initialized.
                    if (!obj.GetVGood().initialized)
                        return;

                    if (OnPurchaseClick != null)
                        OnPurchaseClick(obj.GetVGood());
                };

                obj.OnUseClick += () =>
                {
                    if (!obj.GetVGood().initialized)
                        return;

                    if (OnUseClick != null)
                        OnUseClick(obj.GetVGood());
                };

                obj.OnAdsButtonClick += () =>
                {
                    if (OnShowAdsClick != null)
                        OnShowAdsClick();
                };
            };
        }
    }
}
