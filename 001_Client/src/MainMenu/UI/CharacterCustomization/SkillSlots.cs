/*
 * Lists a character's skill slots as pooled views in one layout and tracks which slot is selected.
 * AddSlot activates a pooled view and fills it from a SkillSlotInfo. RebuildLayout then lays out
 * the views, resizes this panel, shows the title only when slots exist and reapplies the
 * selection. The selection is kept by slot index through selectedSlotInfo. Clicks on views that
 * hold slot info are forwarded through OnSlotClick together with this panel and the view.
 */
using System;
using Client.Collections;
using Client.Lobby.Skills;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    internal class SkillSlots : MonoBehaviour
    {
        [SerializeField] private SkillSlotView slotsPrefab;
        [SerializeField] private Layout        layout;
        [SerializeField] private GameObject titleObj;

        private UnityObjectsStorage<SkillSlotView> slotObjects;
        /// <summary>
        /// Null when nothing is selected. Clear leaves it set, so after refilling, RebuildLayout
        /// reselects the slot with the same index if one exists.
        /// </summary>
        private SkillSlotInfo selectedSlotInfo;

        public event Action<SkillSlots, SkillSlotInfo, SkillSlotView> OnSlotClick;

        public bool GetIsSlotSelected()
        {
            return selectedSlotInfo != null;
        }

        public void AddSlot(SkillSlotInfo slotInfo, bool isUnlocked)
        {
            var slot = slotObjects.AddActiveObject();
            slot.SetSlotInfo(slotInfo);
            slot.SetSkill(slotInfo.GetSkill(), slotInfo.GetSkillLevel());
            slot.SetUnlocked(isUnlocked);
            slot.SetEquipped(slotInfo.HasUpgrade());
        }

        public void RebuildLayout()
        {
            layout.Rebuild();
            var height = ((RectTransform) layout.transform).rect.height;
            var rect   = ((RectTransform) transform);
            if (slotObjects.Count == 0)
            {
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.anchoredPosition.y);
            }
            else
            {
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            }

            titleObj.SetActive(slotObjects.Count != 0);

            // The selection is reapplied by index because the views may now hold different slot
            // infos; if no view has that index, the selection becomes null.
            if (selectedSlotInfo != null) SetSelectedSlot(selectedSlotInfo.GetIndex());
        }

        public SkillSlotInfo GetSelectedSlotInfo()
        {
            return selectedSlotInfo;
        }

        public void Clear()
        {
            slotObjects.SetActiveObjectsCount(0);
            titleObj.gameObject.SetActive(false);
        }

        public void SetSelectedSlot(int index)
        {
            // Cleared first so that an index no view holds leaves nothing selected. With duplicate
            // indices, every match is highlighted and the last match becomes the stored info.
            selectedSlotInfo = null;
            for (int i = 0; i < slotObjects.Count; i++)
            {
                var info     = slotObjects[i].GetSlotInfo();
                var selected = info != null && info.GetIndex() == index;
                slotObjects[i].SetSelected(selected);
                if (selected) { selectedSlotInfo = info; }
            }
        }

        public void ResetSelectedSlot()
        {
            for (int i = 0; i < slotObjects.Count; i++) { slotObjects[i].SetSelected(false); }

            selectedSlotInfo = null;
        }

        public void SetUnlocked(bool unlocked)
        {
            for (int i = 0; i < slotObjects.Count; i++) { slotObjects[i].SetUnlocked(unlocked); }
        }

        private void Awake()
        {
            InitStorage();
        }

        void InitStorage()
        {
            slotObjects = new UnityObjectsStorage<SkillSlotView>(slotsPrefab);
            // Each newly active view starts unselected, so a reused view keeps no old highlight.
            slotObjects.OnActiveObjectAdded += (obj) =>
            {
                obj.SetSelected(false);
                obj.transform.SetParent(layout.transform, false);
                obj.gameObject.SetActive(true);
            };
            slotObjects.OnPlacedIntoPool += (obj) =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            };
            slotObjects.OnObjectInstantiated += obj =>
            {
                obj.OnClick += () =>
                {
                    var info = obj.GetSlotInfo();
                    // Views without slot info do not raise OnSlotClick.
                    if (info == null) return;
                    OnSlotClick?.Invoke(this, info, obj);
                };
            };
        }

        /// <summary>
        /// Searches the views by slot index in order; returns false and sets slot to null when no
        /// view matches.
        /// </summary>
        bool TryGetSlot(int index, out SkillSlotView slot)
        {
            for (int i = 0; i < slotObjects.Count; i++)
            {
                var info = slotObjects[i].GetSlotInfo();
                if (info != null && info.GetIndex() == index)
                {
                    slot = slotObjects[i];
                    return true;
                }
            }
            slot = null;
            return false;
        }
    }
}
