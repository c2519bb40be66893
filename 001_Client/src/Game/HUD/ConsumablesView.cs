/*
 * Drives the four consumable buttons of the match HUD. The constructor finds the slot objects
 * under the canvas's Consumables child and wires each button. Update refills the slots every frame
 * from the local avatar's inventory and hides the unused ones. Cooldowns set with SetCooldown are
 * kept per item id and gate both the cooldown fill and the tap. Taps reach the game only through
 * OnConsumableClick.
 */
using System;
using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// The slots of the consumables the local avatar carries: each shows the item's icon, how
    /// many are left and its cooldown; tapping a ready one asks to use it.
    /// </summary>
    internal class ConsumablesView
    {
        /// <summary>
        /// Consumables beyond the first four found in the inventory get no slot.
        /// </summary>
        private const int SlotsCount = 4;
        private const float AllSlotsTakenShowTime = 2f;

        private class Slot
        {
            internal Button button;
            internal Image icon;
            internal Image cooldown;
            internal Text count;
            /// <summary>
            /// -1 marks an empty slot; Update writes it every frame.
            /// </summary>
            internal int itemId = -1;
        }

        private readonly GameManager gameManager;
        private readonly CanvasGroup canvasGroup;
        private readonly GameObject stunned;
        private readonly GameObject allSlotsTaken;
        private readonly Slot[] slots = new Slot[SlotsCount];
        /// <summary>
        /// Kept per item id and never removed, so a cooldown persists even while its item is absent
        /// from the slots.
        /// </summary>
        private readonly Dictionary<int, float> cooldownStart = new Dictionary<int, float>();
        private readonly Dictionary<int, float> cooldownEnd = new Dictionary<int, float>();
        private float allSlotsTakenHideTime;

        /// <summary>
        /// Raised with the item id of the slot tapped.
        /// </summary>
        internal event Action<int> OnConsumableClick;

        internal ConsumablesView(HUDView hud)
        {
            gameManager = hud.gameManager;
            // Needs children named Consumables, Stunned, AllSlotsTaken and Slot0 to Slot3.
            Transform root = hud.canvas.transform.Find("Consumables");
            canvasGroup = root.GetComponent<CanvasGroup>();
            stunned = root.Find("Stunned").gameObject;
            allSlotsTaken = root.Find("AllSlotsTaken").gameObject;
            stunned.SetActive(false);
            allSlotsTaken.SetActive(false);
            for (int i = 0; i < SlotsCount; i++)
            {
                Transform slotTransform = root.Find("Slot" + i);
                var slot = new Slot
                {
                    button = slotTransform.GetComponent<Button>(),
                    icon = slotTransform.FindChildComponent<Image>("Icon"),
                    cooldown = slotTransform.FindChildComponent<Image>("Cooldown"),
                    count = slotTransform.FindChildComponent<Text>("Count")
                };
                // The closure reads slot.itemId when the button is tapped, so it uses whatever
                // item Update last put in that slot.
                slot.button.onClick.AddListener(() =>
                {
                    if (slot.itemId >= 0 && GetCooldownLeft(slot.itemId) <= 0f)
                    {
                        OnConsumableClick?.Invoke(slot.itemId);
                    }
                });
                slots[i] = slot;
            }
        }

        /// <summary>
        /// Starts the item's cooldown; zero clears it.
        /// </summary>
        internal void SetCooldown(int itemId, float cooldown)
        {
            // Both times come from the same Time.time, so the length used for the fill equals the
            // cooldown given.
            cooldownStart[itemId] = Time.time;
            cooldownEnd[itemId] = Time.time + cooldown;
        }

        internal void ShowAllSlotsTaken()
        {
            allSlotsTaken.SetActive(true);
            // Hidden again by Update once two seconds have passed.
            allSlotsTakenHideTime = Time.time + AllSlotsTakenShowTime;
        }

        internal void SetStunned(bool isStunned)
        {
            stunned.SetActive(isStunned);
        }

        internal void SetEnabled(bool isEnabled)
        {
            canvasGroup.interactable = isEnabled;
            // A disabled panel stays visible at half opacity and ignores taps.
            canvasGroup.alpha = isEnabled ? 1f : 0.5f;
        }

        /// <summary>
        /// Fills the slots with the consumables in the local avatar's inventory, in item order.
        /// </summary>
        internal void Update()
        {
            // Hiding is checked every frame rather than timed, so the message lasts until the
            // first Update after the deadline.
            if (allSlotsTaken.activeSelf && Time.time >= allSlotsTakenHideTime)
            {
                allSlotsTaken.SetActive(false);
            }
            AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
            int slotIndex = 0;
            if (localAvatar != null)
            {
                foreach (KeyValuePair<int, int> item in localAvatar.Inventory)
                {
                    ItemData itemData = Settings.Instance.itemSettings.GetItem(item.Key);
                    // Continue rather than break: once all slots are filled, the remaining items
                    // are walked but skipped. Items with a count of zero or less and
                    // non-consumables never take a slot.
                    if (slotIndex == SlotsCount || item.Value <= 0 || !(itemData is ConsumableItemData))
                    {
                        continue;
                    }
                    Slot slot = slots[slotIndex++];
                    slot.itemId = item.Key;
                    slot.icon.sprite = itemData.iconSprite;
                    slot.count.text = item.Value.ToString();
                    float cooldownLeft = GetCooldownLeft(item.Key);
                    // Fraction of the cooldown still left: for a 10 second cooldown with 4 seconds
                    // left, the fill is 0.4.
                    slot.cooldown.fillAmount = cooldownLeft > 0f ? cooldownLeft / (cooldownEnd[item.Key] - cooldownStart[item.Key]) : 0f;
                    slot.button.gameObject.SetActive(true);
                }
            }
            // Clears and hides every slot not filled this frame, including all four when there is
            // no local avatar.
            for (; slotIndex < SlotsCount; slotIndex++)
            {
                slots[slotIndex].itemId = -1;
                slots[slotIndex].button.gameObject.SetActive(false);
            }
        }

        private float GetCooldownLeft(int itemId)
        {
            float end;
            // Goes negative once the cooldown has passed, which the callers treat as ready.
            return cooldownEnd.TryGetValue(itemId, out end) ? end - Time.time : 0f;
        }
    }
}
