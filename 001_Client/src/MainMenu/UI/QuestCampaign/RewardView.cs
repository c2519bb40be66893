/*
 * Builds a row of reward items from pooled RewardItemView instances placed under a
 * HorizontalLayout. Items are appended through chained AddItem and AddItems calls, and
 * SetRewardInfo clears the row and refills it from a RewardInfo. Rebuild reflows the layout and
 * moves it back to its anchor. The pool is made lazily on first use, so any public member can be
 * called first.
 */
using System;
using Client.Collections;
using Client.Lobby;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.QuestCampaign
{
    class RewardView: MonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField]
        private HorizontalLayout layout;

        [SerializeField]
        private RewardItemView itemPrefab;
#pragma warning restore 0649

        private UnityObjectsStorage<RewardItemView> storage;

        /// <summary>
        /// Counts the items in the storage, which InitStorage creates if needed.
        /// </summary>
        public int ItemsCount
        {
            get
            {
                InitStorage();

                return storage.Count;
            }
        }

        /// <summary>
        /// Zero counts are skipped, so no empty entry appears; after AddActiveObject, the new item
        /// is the last one in storage.
        /// </summary>
        public RewardView AddItem(string name, int count)
        {
            if (count == 0)
            {
                return this;
            }
            
            InitStorage();
            
            storage.AddActiveObject();
            storage[storage.Count - 1].SetItem(name, count);

            return this;
        }

        public RewardView AddItem(RewardInfo.VirtualGood item)
        {
            if (item.quantity == 0)
            {
                return this;
            }
            
            // The quantity is cast to int before being passed on.
            AddItem(item.name, (int)item.quantity);

            return this;
        }

        public RewardView AddItems(RewardInfo.VirtualGood[] items)
        {
            // A null array adds nothing.
            if (items == null)
            {
                return this;
            }
            
            for (var i = 0; i < items.Length; i++)
            {
                AddItem(items[i]);
            }

            return this;
        }

        public void SetRewardInfo(RewardInfo rewardInfo)
        {
            Clear();
            
            if (rewardInfo == null)
            {
                return;
            }

            // Order on screen: currencies, then virtual goods, then experience, then battle
            // tokens; the last two are dropped when zero.
            AddItems(rewardInfo.currencies);
            AddItems(rewardInfo.VGoods);
            AddItem("Experience", rewardInfo.experience);
            AddItem("BattleToken", rewardInfo.battleTokens);
        }

        public void Rebuild()
        {
            // After the layout is rebuilt, its anchored position is reset to zero; the cast needs
            // the layout's transform to be a RectTransform.
            layout.Rebuild();
            ((RectTransform)layout.transform).anchoredPosition = Vector2.zero;
        }

        public void Clear()
        {            
            InitStorage();

            storage.SetActiveObjectsCount(0);
        }

        private void InitStorage()
        {
            if (storage != null)
            {
                return;
            }

            if (itemPrefab == null)
            {
                throw new NullReferenceException("itemPrefab == null!");
            }
            
            storage = new UnityObjectsStorage<RewardItemView>(itemPrefab);
            // Active items go under the layout so it arranges them; pooled items are hidden and
            // moved under this view, out of the layout.
            storage.OnActiveObjectAdded += obj =>
            {
                obj.transform.SetParent(layout.transform, false);
                obj.gameObject.SetActive(true);
            };

            storage.OnPlacedIntoPool += obj =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            };

            // A view copied from a card that showed a reward holds that reward's items: they are pooled for reuse.
            foreach (var item in layout.GetComponentsInChildren<RewardItemView>())
                storage.AddObjToPool(item);
        }
    }
}
