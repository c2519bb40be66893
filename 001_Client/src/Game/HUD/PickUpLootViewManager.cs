/*
 * Runs the loot pickup flow for the local avatar: finding nearby loot, labelling it, picking items
 * up after a hold time and handling weapon swaps. Update must run every frame. Every half second
 * it asks LootManager for targets near the avatar's eye point and resizes a pool of name
 * highlights to match. On every frame it moves those highlights and advances the pickup timer.
 * PickUpItem sends the request to the game manager and enqueues a message on the PickUpIndicator,
 * which Update flushes at the end of each pass.
 */
using Client.Game.HUD;
using Client.MonoBehaviours;
using UnityEngine;
using Client.Game.Items;
using Client.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;
using System.Collections.Generic;

namespace Client.Game.HUD
{
	class PickUpLootViewManager
	{
		/// <summary>
		/// One floating name label for a loot item: a screen tracker keeps the label over the item,
		/// and a concealer shows or hides it.
		/// </summary>
		private class ItemHighlight
		{
			internal ObjectTrackerForUI targetHighlighter;
			internal IObjectConcealer objNameConcealer;
			internal ITextMeshProUGUIAdapter objNameLabel;

			internal void Hide()
			{
				targetHighlighter.Target = null;
				objNameConcealer.Hide();
			}
		}

		private PickUpIndicator pickUpIndicator;
		/// <summary>
		/// Counts down to the next target refresh. It starts at zero, so the first Update refreshes
		/// at once.
		/// </summary>
		private float timeToUpdNearestLoot;

		private readonly ConcealerBuilder concealerBuilder;
		private readonly LocalAvatarItemsComparer itemsComparer = null;
		private readonly HUDView hud;
		private readonly float nearestLootUpdInterval = 0.5f;
		/// <summary>
		/// Hold timer for auto pickup. It is reset to the full setting whenever the avatar is not
		/// on foot, nothing is in reach, or a pickup has just run.
		/// </summary>
		private float timeLeftForPickUp = Settings.Instance.playerSettings.timeForItemPickUp;
		private Vector3 lastPlayerPos = Vector3.zero;
		private readonly List<ItemHighlight> itemHightlights = new List<ItemHighlight>();
		/// <summary>
		/// How many pool entries are in use; the pool list itself only grows.
		/// </summary>
		private int itemHighlightCount;

		/// <summary>
		/// Any value of zero or more is read as a pending swap request. This class itself only
		/// writes -1, which clears the request.
		/// </summary>
		internal int swapWeponState = -1;
		float swapWeaponStartTime = 0;
		internal bool CanSwapWeapon
		{
			get;
			private set;
		}

		public bool IsVisible
		{
			get;
			private set;
		}

		public PickUpLootViewManager(HUDView hud, ConcealerBuilder concealerBuilder)
		{
			this.hud = hud;

			this.concealerBuilder = concealerBuilder;

			itemsComparer = new LocalAvatarItemsComparer(hud.gameManager);

			pickUpIndicator = Resources.Load<PickUpIndicator>("Prefabs/UI/HUD/PickUpIndicator");
			pickUpIndicator = GameObject.Instantiate(pickUpIndicator, hud.localPlayerStateBars.transform, false);
			// Index 0 puts the indicator first among its siblings, so it is drawn beneath them.
			pickUpIndicator.transform.SetSiblingIndex(0);
		}

        void AddTargetHighlight()
        {
			Transform instance = GameObject.Instantiate(Resources.Load<Transform>(ResourcesInfo.lootPickupViewPrefabPath));
			instance.SetParent(hud.canvas.transform, false);

			Transform name = instance.Find("ObjectName").transform;
			ITextMeshProUGUIAdapter objNameLabel = name.FindChildComponent<ITextMeshProUGUIAdapter>("Text");

			// The builder is shared, so visibility and target must be set right before each build.
			concealerBuilder.IsVisibleAtStart = false;
			concealerBuilder.TargetObject = name.gameObject;
			IObjectConcealer objNameConcealer = concealerBuilder.BuildConcealer();

			ObjectTrackerForUI targetHighlighter = new ObjectTrackerForUI(hud.canvas, Camera.main);
            targetHighlighter.SetUITarget((RectTransform)name);
            // Lifts the name label 50 canvas units above the item's screen point.
            targetHighlighter.Offset = new Vector2(0, 50);
			itemHightlights.Add(new ItemHighlight()
			{
				objNameLabel = objNameLabel,
				objNameConcealer = objNameConcealer,
				targetHighlighter = targetHighlighter
			});
        }

        public void Update()
		{
			AvatarController localAvatar = hud.gameManager.AvatarManager.LocalAvatar;
			// Only the Foot and Knee states count. A missing avatar counts as not on foot, which
			// clears the targets on the next refresh.
			bool isFoot = localAvatar != null
				&& (localAvatar.CurrentState == AvatarController.State.Foot || localAvatar.CurrentState == AvatarController.State.Knee);

			timeToUpdNearestLoot -= Time.deltaTime;
			if (timeToUpdNearestLoot <= 0)
			{
				timeToUpdNearestLoot = nearestLootUpdInterval;

				if (!isFoot)
				{
					hud.gameManager.LootManager.ClearPickupTargets();
				}
				else
				{	
					// The search uses the position stored near the end of the previous Update,
					// raised by the avatar's eye height, with a radius of 3.
					hud.gameManager.LootManager.FindNearestItemInstances(new Vector3(lastPlayerPos.x, lastPlayerPos.y + localAvatar.EyeHeight, lastPlayerPos.z), 3f);
				}

                if (hud.gameManager.LootManager.pickupTargets.Count == 0)
                {
					HideItemHighlights();
                }

				List<LootManager.PickupTarget> pickupTargets = hud.gameManager.LootManager.pickupTargets;
				// Adds highlights until the pool is as long as the target list: with 2 pooled and
				// 4 targets, two are created.
				for (int i = itemHightlights.Count; i < pickupTargets.Count; i++)
				{
					AddTargetHighlight();
				}

				// Hides highlights that were active at the last refresh but now have no target:
				// with 4 active and 2 targets, entries 2 and 3 are hidden.
				for (int i = pickupTargets.Count; i < itemHighlightCount; i++)
				{
					itemHightlights[i].Hide();
				}

				itemHighlightCount = pickupTargets.Count;
				for (int i = 0; i < itemHighlightCount; i++)
				{
					ItemHighlight itemHighlight = itemHightlights[i];
					LootManager.PickupTarget pickupTarget = pickupTargets[i];
					itemHighlight.targetHighlighter.Target = pickupTarget.itemInstance.gameObject.transform;
					// The localization key is the prefix joined with the item object's name.
					string name = LocalizationManager.GetLocalizedValue("lootItemName" + pickupTarget.itemInstance.gameObject.name);
					itemHighlight.objNameLabel.Text = name;
					itemHighlight.objNameConcealer.Show();
				}
			}

			for (int i = 0; i < itemHighlightCount; i++)
			{
				// Trackers move every frame, not just on refresh, so the labels follow camera
				// movement.
				itemHightlights[i].targetHighlighter.Update();
			}

			if (localAvatar == null)
				return;

			lastPlayerPos = localAvatar.character.transform.position;

			if (!isFoot)
			{
				swapWeponState = -1;
				timeLeftForPickUp = Settings.Instance.playerSettings.timeForItemPickUp;
				return;
			}

			if (hud.gameManager.LootManager.pickupTargets.Count == 0)
			{
				CanSwapWeapon = false;
				timeLeftForPickUp = Settings.Instance.playerSettings.timeForItemPickUp;
				return;
			}

			timeLeftForPickUp -= Time.deltaTime;
			// Runs from 0 to 1 as the hold time passes; the timer restarts after each pickup and
			// while no loot is in reach.
			float progress = (Settings.Instance.playerSettings.timeForItemPickUp - timeLeftForPickUp) / Settings.Instance.playerSettings.timeForItemPickUp;

			// A negative slot id is treated as empty and gives a base id of -1 below.
			int primaryWeaponId = localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int secondaryWeaponId = localAvatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
			int primaryWeaponBaseId = primaryWeaponId >= 0 ? Settings.Instance.itemSettings.Items[primaryWeaponId].baseItem : -1;
			int secondaryWeaponBaseId = secondaryWeaponId >= 0 ? Settings.Instance.itemSettings.Items[secondaryWeaponId].baseItem : -1;

			LootManager.ItemInstance firstWeaponInstance = null;
			int addWeaponCount = 0;

			bool canSwitchWeapon = false;
			bool pickupStarted = false;

			foreach (LootManager.PickupTarget pickupTarget in hud.gameManager.LootManager.pickupTargets)
			{
				LootManager.ItemInstance itemInstance = pickupTarget.itemInstance;
				if (itemInstance.itemData is WeaponItemData)
				{
					int baseItemId = Settings.Instance.itemSettings.Items[itemInstance.itemId].baseItem;
					// A weapon is a swap candidate only when both slots hold weapons and its base
					// item differs from both. Such weapons are never picked up automatically.
					if (primaryWeaponBaseId >= 0 && primaryWeaponBaseId != baseItemId &&
						secondaryWeaponBaseId >= 0 && secondaryWeaponBaseId != baseItemId)
					{
						if (swapWeponState < 0)
						{
							canSwitchWeapon = true;
							if (!CanSwapWeapon)
							{
								swapWeaponStartTime = Time.time;
								CanSwapWeapon = true;
							}
							else
							{
								// After a candidate has stayed in reach for more than 2 seconds,
								// the hint is shown once. Setting the start time to MaxValue keeps
								// the difference from passing 2 again until CanSwapWeapon goes
								// false and the clock restarts.
								if (Time.time - swapWeaponStartTime > 2.0f)
								{
									swapWeaponStartTime = float.MaxValue;
									hud.ShowLocalPlayerMessage(LocalizationManager.GetLocalizedValue("messagePressSwapWeapon"), false);
								}
							}
						}
						else
						{
							// During a swap request each candidate overwrites this, so the last
							// one in the list is picked up after the loop.
							firstWeaponInstance = itemInstance;
						}

						continue;
					}
					else if ((addWeaponCount == 1 &&
						(primaryWeaponId >= 0 || secondaryWeaponId >= 0)) ||
						addWeaponCount == 2)
					{
						// This caps auto-picked weapons at two when both slots are empty and at
						// one when either slot is filled. For example, with only the primary slot
						// filled, the first weapon is counted and any later one is skipped.
						continue;
					}

					addWeaponCount++;
				}

				// Non-weapon items and allowed weapons show full progress and are picked up once
				// the hold timer has run out.
				itemInstance.item.SetProgress(1);
				if (timeLeftForPickUp <= 0)
				{
					PickUpItem(itemInstance);
					pickupStarted = true;
				}
			}

			CanSwapWeapon = canSwitchWeapon;
			// A pending swap is consumed here: the stored weapon, if any, is requested, and the
			// targets are cleared so the next refresh starts fresh.
			if (swapWeponState >= 0)
			{
				swapWeponState = -1;
				if (firstWeaponInstance != null)
					PickUpItem(firstWeaponInstance);
				hud.gameManager.LootManager.ClearPickupTargets();
			}

			pickUpIndicator.ShowEnqueuedItems();

			if (pickupStarted)
			{
				// After any pickup the hold timer restarts and targets are searched again at once,
				// so picked items drop out of the list.
				timeLeftForPickUp = Settings.Instance.playerSettings.timeForItemPickUp;
				hud.gameManager.LootManager.FindNearestItemInstances(new Vector3(lastPlayerPos.x, lastPlayerPos.y + localAvatar.EyeHeight, lastPlayerPos.z), 3f);
			}
		}

		private void HideItemHighlights()
		{
			for (int i = 0; i < itemHighlightCount; i++)
			{
				itemHightlights[i].Hide();
			}
			itemHighlightCount = 0;
		}

		private void PickUpItem(LootManager.ItemInstance itemInstance)
		{
			if (itemInstance == null || itemInstance.gameObject == null)
				return;

			int instanceId = itemInstance.instanceId;
			int quantity;
			int newItemId = hud.gameManager.RequestItemPickup(instanceId, out quantity);

			// A result of -1 for a consumable means no free slot. The item's progress is reset,
			// and the HUD shows the all-slots-taken notice.
			if (newItemId == -1 && itemInstance.itemData.slot == SlotType.Consumables)
			{
				itemInstance.item.SetProgress(0);
				hud.consumables.ShowAllSlotsTaken();
				return;
			}

            // When the request returns a quantity of zero, the message shows what the avatar now
            // holds of the base item, adding the inventory and clip counts.
            if (quantity == 0)
            {
				AvatarController localAvatar = hud.gameManager.AvatarManager.LocalAvatar;
				if (newItemId >= 0 && localAvatar != null)
				{
					int id = Settings.Instance.itemSettings.Items[newItemId].baseItem;
					if (localAvatar.Inventory.ContainsKey(id))
						quantity += localAvatar.Inventory[id];

					if (localAvatar.Clips.ContainsKey(id))
						quantity += localAvatar.Clips[id];
				}
			}

            hud.gameManager.GameAudioManager.PlayItemPickup(newItemId);

			PickUpMessageObject.MessageParams messageParams = new PickUpMessageObject.MessageParams()
			{
				name = itemInstance.gameObject.name,
				quantity = quantity,
				rarity = itemInstance.itemData.rarity
			};

			pickUpIndicator.Enqueue(messageParams);
		}
	}
}
