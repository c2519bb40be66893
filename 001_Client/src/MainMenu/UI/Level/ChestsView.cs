/*
 * Shows the chest slots of the menu and counts down to each chest's opening. The constructor makes
 * one slot per child of "Slots" in the prefab and wires each button to raise OnSlotClick with that
 * slot's index. Init takes the slot data, marks each slot empty or loads its chest icon, and
 * clears the timers. Update, which the owner calls every frame, fills the timers in. Until Init
 * runs, Update shows nothing.
 */
using System;
using Client.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Chest slots of the main screen: each shows its chest and the time left until it opens, or
    /// that it is empty. A click on a slot tells its number.
    /// </summary>
    class ChestsView : MenuView
    {
        private const string iconsPath = "UI/ChestIcons/";

        private readonly SlotObject[] slotObjects;
        /// <summary>
        /// Starts as an empty array so that Update draws nothing until Init supplies the slot data.
        /// </summary>
        private ChestSlotInfo[] slots = new ChestSlotInfo[0];

        public event Action<int> OnSlotClick;

        public ChestsView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/ChestSlots")
        {
            var slotsParent = Transform.Find("Slots");
            slotObjects = new SlotObject[slotsParent.childCount];
            for (int i = 0; i < slotObjects.Length; i++)
            {
                // The loop variable is copied because every lambda would otherwise capture the
                // same i and report the final value.
                int slotNum = i;
                slotObjects[i] = new SlotObject(slotsParent.GetChild(i));
                slotObjects[i].button.onClick.AddListener(() => OnSlotClick?.Invoke(slotNum));
            }
        }

        public void Init(ChestSlotInfo[] slots)
        {
            this.slots = slots;
            for (int i = 0; i < slotObjects.Length; i++)
            {
                // Slot objects with no matching data count as empty. For example, 3 slot objects
                // and 2 infos leave the third slot empty.
                bool empty = i >= slots.Length || slots[i].IsEmpty;
                slotObjects[i].emptyObj.SetActive(empty);
                slotObjects[i].chestImage.gameObject.SetActive(!empty);
                // The timer is cleared here and refilled by the next Update for chests that are
                // present.
                slotObjects[i].timerLabel.Text = string.Empty;
                if (!empty)
                    slotObjects[i].chestImage.sprite = Resources.Load<Sprite>(iconsPath + slots[i].chest.name);
            }
        }

        public void Update()
        {
            if (!enabled)
                return;

            // Bounded by both arrays, so a data array shorter or longer than the slots never
            // indexes out of range.
            for (int i = 0; i < slotObjects.Length && i < slots.Length; i++)
            {
                if (slots[i].IsEmpty)
                    continue;
                float timeLeft = slots[i].GetTimeLeft();
                // The time is rounded up to whole seconds, so 4.2 seconds left shows as 5. Zero or
                // less shows the localized "chestReady" text.
                slotObjects[i].timerLabel.Text = timeLeft > 0
                    ? TimeSpan.FromSeconds(Mathf.Ceil(timeLeft)).GetLocalizedString()
                    : LocalizationManager.GetLocalizedValue("chestReady");
            }
        }

        private class SlotObject
        {
            public readonly Button button;
            public readonly Image chestImage;
            public readonly GameObject emptyObj;
            public readonly ITextMeshProUGUIAdapter timerLabel;

            public SlotObject(Transform transform)
            {
                button = transform.GetComponent<Button>();
                chestImage = transform.Find<Image>("ChestImage");
                emptyObj = transform.Find("Empty").gameObject;
                timerLabel = transform.Find<ITextMeshProUGUIAdapter>("TimerText");
            }
        }
    }
}
