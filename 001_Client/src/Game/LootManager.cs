using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// The loot lying on the map: the item objects by instance id, their flight when dropped and
	/// the items near the local avatar that it can pick up.
	/// </summary>
	internal class LootManager
	{
		internal class ItemInstance
		{
			internal int instanceId;
			internal int itemId;
			internal ItemData itemData;
			internal GameObject gameObject;
			internal Item item;
		}

		internal class PickupTarget
		{
			internal ItemInstance itemInstance;
			internal float distance;
		}

		/// <summary>
		/// A dropped item flying from where it was dropped to where it lands.
		/// </summary>
		private class Flight
		{
			internal ItemInstance itemInstance;
			internal Vector3 start;
			internal Vector3 end;
			internal float startTime;
		}

		private const float FlightDuration = 0.5f;
		private const float FlightHeight = 1.5f;
		private const float FlightDistance = 1.5f;

		internal readonly Dictionary<int, ItemInstance> items = new Dictionary<int, ItemInstance>();
		internal readonly List<PickupTarget> pickupTargets = new List<PickupTarget>();

		/// <summary>
		/// Counts the items this client has dropped, so its instance ids do not repeat.
		/// </summary>
		internal int instanceOffset;

		private readonly GameManager gameManager;
		private readonly ItemsPrefabsLoader prefabsLoader = new ItemsPrefabsLoader();
		private readonly List<Flight> flights = new List<Flight>();

		internal LootManager(GameManager gameManager)
		{
			this.gameManager = gameManager;
		}

		/// <summary>
		/// Puts the item on the map under the instance id, in place of any item that had it.
		/// </summary>
		internal void SetItem(int instanceId, int itemId, Vector3 position)
		{
			RemoveLootInstance(instanceId);
			ItemData itemData = Settings.Instance.itemSettings.GetItem(itemId);
			GameObject gameObject = prefabsLoader.LoadAndInstantiate(itemData.name, itemData.slot, itemData.rarity);
			gameObject.transform.position = position;
			items.Add(instanceId, new ItemInstance
			{
				instanceId = instanceId,
				itemId = itemId,
				itemData = itemData,
				gameObject = gameObject,
				item = gameObject.GetComponent<Item>()
			});
		}

		/// <summary>
		/// Throws the item out in an arc, to land a little away in a random direction.
		/// </summary>
		internal void ApplyParabolicTrajectory(int instanceId)
		{
			ItemInstance itemInstance;
			if (!items.TryGetValue(instanceId, out itemInstance))
			{
				return;
			}
			Vector2 offset = Random.insideUnitCircle.normalized * FlightDistance;
			Vector3 start = itemInstance.gameObject.transform.position;
			flights.Add(new Flight
			{
				itemInstance = itemInstance,
				start = start,
				end = start + new Vector3(offset.x, 0, offset.y),
				startTime = Time.time
			});
		}

		internal void RemoveLootInstance(int instanceId)
		{
			ItemInstance itemInstance;
			if (!items.TryGetValue(instanceId, out itemInstance))
			{
				return;
			}
			items.Remove(instanceId);
			flights.RemoveAll(f => f.itemInstance == itemInstance);
			Object.Destroy(itemInstance.gameObject);
		}

		/// <summary>
		/// Clears the map of loot before the match.
		/// </summary>
		internal void ResetItems()
		{
			foreach (ItemInstance itemInstance in items.Values)
			{
				Object.Destroy(itemInstance.gameObject);
			}
			items.Clear();
			flights.Clear();
			pickupTargets.Clear();
			instanceOffset = 0;
		}

		/// <summary>
		/// In the easy first match, a rifle and a medkit wait at the spawn point of the zone the
		/// player landed in.
		/// </summary>
		internal void SetEasyModeItems(int zoneId)
		{
			Transform spawnPoints = GameObject.Find("PlayerSpawnPoints").transform;
			for (int i = 0; i < spawnPoints.childCount; i++)
			{
				SpawnPoint spawnPoint = spawnPoints.GetChild(i).GetComponent<SpawnPoint>();
				if (spawnPoint != null && spawnPoint.zoneId == zoneId)
				{
					Vector3 position = spawnPoint.transform.position;
					gameManager.RequestItemDrop(gameManager.ItemManager.assaultRifleItemId, position + Vector3.right);
					gameManager.RequestItemDrop(gameManager.ItemManager.MedkitItemId, position - Vector3.right);
					return;
				}
			}
		}

		/// <summary>
		/// Picks the item up for the local avatar. Gives the item id, or -1 when it is gone or the
		/// avatar has no room for it; for the match resources, pickedUpCount is the amount taken.
		/// </summary>
		internal int PickupItem(int instanceId, out int pickedUpCount)
		{
			pickedUpCount = 0;
			ItemInstance itemInstance;
			AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
			if (!items.TryGetValue(instanceId, out itemInstance) || localAvatar == null || !localAvatar.GetCanPickUp(itemInstance.itemId))
			{
				return -1;
			}
			if (gameManager.ItemManager.GetIsLocalResource(itemInstance.itemId))
			{
				pickedUpCount = gameManager.localResourceDrop.PickUpResource(itemInstance.itemId);
			}
			else
			{
				TakeItem(localAvatar, itemInstance);
			}
			RemoveLootInstance(instanceId);
			return itemInstance.itemId;
		}

		/// <summary>
		/// As the bots take loot: a weapon goes into an empty weapon slot (a new one with three
		/// clips of ammo, a known one adds a clip), armor is asked of the game, and a consumable
		/// is counted in the inventory.
		/// </summary>
		private void TakeItem(AvatarController avatar, ItemInstance itemInstance)
		{
			int baseItem = Settings.Instance.itemSettings.Items[itemInstance.itemId].baseItem;
			if (itemInstance.itemData is WeaponItemData weapon)
			{
				int clip = weapon.GetAmmoInClip();
				avatar.Inventory[baseItem] = avatar.HasItem(baseItem) ? avatar.Inventory[baseItem] + clip : 3 * clip;
				if (avatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) < 0)
				{
					gameManager.RequestLocalPlayerEquip(itemInstance.itemId);
				}
				else if (avatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) < 0)
				{
					gameManager.RequestLocalPlayerEquip(itemInstance.itemId, EquipmentSlotType.SecondaryWeapon);
				}
			}
			else if (itemInstance.itemData is ArmorItemData armor)
			{
				gameManager.RequestGiveArmor(armor.armorAmount);
			}
			else if (itemInstance.itemData.slot == SlotType.Consumables)
			{
				avatar.Inventory[itemInstance.itemId] = avatar.HasItem(itemInstance.itemId) ? avatar.Inventory[itemInstance.itemId] + 1 : 1;
			}
		}

		/// <summary>
		/// Fills pickupTargets with the items within the radius of the point, nearest first.
		/// Items still in flight cannot be picked up.
		/// </summary>
		internal void FindNearestItemInstances(Vector3 position, float radius)
		{
			pickupTargets.Clear();
			foreach (ItemInstance itemInstance in items.Values)
			{
				if (flights.Exists(f => f.itemInstance == itemInstance))
				{
					continue;
				}
				float distance = Vector3.Distance(position, itemInstance.gameObject.transform.position);
				if (distance <= radius)
				{
					pickupTargets.Add(new PickupTarget { itemInstance = itemInstance, distance = distance });
				}
			}
			pickupTargets.Sort((a, b) => a.distance.CompareTo(b.distance));
		}

		internal void ClearPickupTargets()
		{
			pickupTargets.Clear();
		}

		/// <summary>
		/// Moves the flying items along their arcs and lands those whose flight is over.
		/// </summary>
		internal void Update()
		{
			for (int i = flights.Count - 1; i >= 0; i--)
			{
				Flight flight = flights[i];
				float t = Mathf.Clamp01((Time.time - flight.startTime) / FlightDuration);
				Vector3 position = Vector3.Lerp(flight.start, flight.end, t);
				position.y += FlightHeight * 4f * t * (1f - t);
				flight.itemInstance.gameObject.transform.position = position;
				if (t >= 1f)
				{
					flights.RemoveAt(i);
				}
			}
		}
	}
}
