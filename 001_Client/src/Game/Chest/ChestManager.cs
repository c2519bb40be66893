/*
 * Spawns, fades, opens and loots chests. The ChestManager constructor builds cumulative per-rarity
 * item chance tables from the item settings. ResetChests seeds a Xoroshiro generator from the game
 * seed to choose spawn points and rarities, and AddChest places player chests that carry weapon
 * ids. Update, called every frame, fades chests by fog-of-war visibility and fills the progress of
 * the chest in open range while the local avatar stays still. It then requests the open, drops the
 * items and retires the chest. RemoveChest plays the opening animation and moves the chest from
 * chests to openChests, where it keeps fading but can no longer be targeted.
 */
using Client.MonoBehaviours;
using System.Collections.Generic;
using System.Linq;
using Client.Game.Items;
using UnityEngine;

namespace Client.Game.Chest
{

	delegate void OpenChestAction(Rarity rarity, bool isBad);

	/// <summary>
	/// Holds one spawned chest prefab along with its progress ring, optional Effects child,
	/// animator, fog visibility state and the per-renderer materials used for fading.
	/// </summary>
	class Chest
	{
		internal int Id { get; private set; }
		internal GameObject ChestBox { get; private set; }

		GameObject progressObject;
		Material progressMaterial;
		GameObject effectsObject;
		Animator animator;
		internal Rarity rarity;
		float openProgress = 0;
		internal bool isBad;
		internal VisibleBehaviour visibleBehaviour;

		/// <summary>
		/// Clamps the value to 0..1 like the anomaly version, but uses the ring object and material
		/// without null checks. Init therefore needs a Progress child with a MeshRenderer.
		/// </summary>
		internal float OpenProgress
		{
			get { return openProgress; }
			set {
				openProgress = value;
				if (openProgress > 1)
				{
					openProgress = 1;
				}
				if (openProgress < 0)
				{
					openProgress = 0;
				}

				progressObject.SetActive(openProgress != 0);
				progressMaterial.SetFloat("_Progress", openProgress == 1 ? 0 : openProgress);
			}
		}

		/// <summary>
		/// Material instances come from Renderer.material, so opacity changes affect only this
		/// chest. lastVisible caches the fog result, and transparency is the current opacity from 0
		/// to 1.
		/// </summary>
		internal List<Material> materials = new List<Material>();
		internal bool lastVisible = true;
		internal float transparency = 1;

		/// <summary>
		/// Player chests always use Rarity.Player and are never bad.
		/// </summary>
		internal Chest(int id, int customChestIndex, Vector3 position, Quaternion rotation)
		{
			var chestObj = CreateInstance(customChestIndex);
			Init(chestObj, id, Rarity.Player, position, rotation, false);
		}
		
		internal Chest(int id, Rarity rarity, Vector3 position, Quaternion rotation, bool isBad = false)
		{
			var chestObj = CreateInstance(rarity);
			Init(chestObj, id, rarity, position, rotation, isBad);
		}

		internal void Open()
		{
			animator.SetBool("open", true);
			if (effectsObject)
				effectsObject.SetActive(true);
		}

		internal void Destroy()
		{
			Object.Destroy(ChestBox);
		}
		
		GameObject CreateInstance(Rarity rarity)
		{
			return Object.Instantiate(Resources.Load<GameObject>("Prefabs/Chest/" + rarity.ToString()));
		}
		
		/// <summary>
		/// Falls back to the Player prefab when the item is not found, has the wrong type, or has
		/// no prefab under Prefabs/Chest/Custom/ with the item's name.
		/// </summary>
		GameObject CreateInstance(int customChestDataIndex)
		{
			Lobby.CharCustomization.ItemData chestData = Lobby.CharCustomization.CustomizationItemsInfo.GetItem(CharacterType.SpecialForce, Lobby.CharCustomization.ItemType.PlaceOfDeath, customChestDataIndex);
			if (!chestData)
			{
				Debug.LogWarning("Can't find customization item with id: " + customChestDataIndex);
				return CreateInstance(Rarity.Player);
			}
			if (chestData.type != Lobby.CharCustomization.ItemType.PlaceOfDeath)
			{
				Debug.LogWarning("customization item " + chestData.name + " has invalid type. Required type is " + Lobby.CharCustomization.ItemType.PlaceOfDeath);
				return CreateInstance(Rarity.Player);
			}
			GameObject chestPrefab = Resources.Load<GameObject>("Prefabs/Chest/Custom/" + chestData.name);
			if (!chestPrefab)
			{
				return CreateInstance(Rarity.Player);
			}
			return Object.Instantiate(chestPrefab);
		}

		void Init(GameObject chestBox, int id, Rarity rarity, Vector3 position, Quaternion rotation, bool isBad)
		{
			Id = id;
			this.rarity = rarity;
			this.isBad = isBad;
			
			ChestBox = chestBox;
			// Keeps the prefab's own X and Z rotation and takes only the yaw from the given
			// rotation.
			Vector3 rot = ChestBox.transform.rotation.eulerAngles;
			rot.y = rotation.eulerAngles.y;
			ChestBox.transform.SetPositionAndRotation(position, Quaternion.Euler(rot));
			if (Physics.Raycast(new Ray(position + new Vector3(0f, 0.5f, 0f), Vector3.down), out RaycastHit hit, 30f, LayerMask.GetMask("Default")))
				position.y = hit.point.y;

			progressObject = ChestBox.transform.Find("Progress").gameObject;
			progressMaterial = progressObject.GetComponent<MeshRenderer>().material;

			effectsObject = ChestBox.transform.Find("Effects")?.gameObject;

			// Hides the ring at spawn.
			OpenProgress = 0;
			
			animator = ChestBox.GetComponent<Animator>();
			visibleBehaviour = ChestBox.GetComponentInChildren<VisibleBehaviour>();

			var rends = ChestBox.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < rends.Length; i++)
			{
				materials.Add(rends[i].material);
			}
		}
	}

	class ChestManager
	{
		internal readonly GameManager gameManager;
		internal readonly Dictionary<int, Chest> chests = new Dictionary<int, Chest>();
		internal readonly List<Chest> openChests = new List<Chest>();

		/// <summary>
		/// chestDropInfo holds cumulative chance thresholds per rarity. playerChestInfo holds the
		/// two weapon ids of each player chest, keyed by chest id.
		/// </summary>
		private Dictionary<Rarity, List<ChestDropInfo>> chestDropInfo = new Dictionary<Rarity, List<ChestDropInfo>>();
		private Dictionary<int, PlayerChestDropInfo> playerChestInfo = new Dictionary<int, PlayerChestDropInfo>();

		internal event OpenChestAction OnLocalPlayerOpenChest;

		internal ChestManager(GameManager gameManager)
		{
			this.gameManager = gameManager;

			// The item id is the index in itemSettings.Items. Items with chances 0.2, 0.5 and 0.3
			// for one rarity give thresholds 0.2, 0.7 and 1.0.
			for (int i = 0; i < MonoBehaviours.Settings.Instance.itemSettings.Items.Length; i++)
			{
				foreach (var s in MonoBehaviours.Settings.Instance.itemSettings.Items[i].chestDropSettings)
				{
					// Заполняем словарик для быстрого доступа к настройкам
					if (!this.chestDropInfo.ContainsKey(s.rarity))
					{
						this.chestDropInfo[s.rarity] = new List<ChestDropInfo>(32);
					}
					ChestDropInfo info = new ChestDropInfo();
					info.itemId = i;
					info.probability = s.chance;
					// Если текущий предмет не первый в списке, увеличиваем сумму всех шансов предыдущих предметов
					if (this.chestDropInfo[s.rarity].Count > 0)
					{
						info.probability += this.chestDropInfo[s.rarity].Last().probability;
					}
					this.chestDropInfo[s.rarity].Add(info);
				}
			}
		}

		/// <summary>
		/// Only plays the open animation and retires the chest. Unlike UnpackChest and the local
		/// open in Update, it drops no items.
		/// </summary>
		internal void OpenChest(int id)
		{
			RemoveChest(id);
		}

		private Chest nearestAvailableForOpenChest;
		private Vector3 lastPlayerPos;
		private int chestDropInstanceIndex = 0;
		/// <summary>
		/// Without an id, the id is LocalAvatarId * 100 plus a running counter; for example, avatar
		/// 3's third chest gets 302. An explicit id that is already present returns -1. A weapon id
		/// below 0 drops nothing.
		/// </summary>
		internal int AddChest(int chestDataIndex, Vector3 pos, int weapon1, int weapon2, int id = -1)
		{
			if (id < 0)
			{
				id = gameManager.AvatarManager.LocalAvatarId * 100 + chestDropInstanceIndex;
				chestDropInstanceIndex += 1;
			}
			else if (chests.ContainsKey(id))
			{
				return -1;
			}

			CreateChest(id, chestDataIndex, pos, Quaternion.identity);
			playerChestInfo[id] = new PlayerChestDropInfo {weapon1 = weapon1, weapon2 = weapon2};
			return id;
		}

		internal void Update()
		{
			if (gameManager.gameMode != GameManager.GameMode.Normal &&
				gameManager.gameMode != GameManager.GameMode.SoundTest)
				return;

			var avatarController = gameManager.AvatarManager.LocalAvatar;

			Chest nearestChest = nearestAvailableForOpenChest;
			nearestAvailableForOpenChest = null;
			// Opened chests only fade; they are never candidates for opening.
			for (int i = openChests.Count - 1; i >= 0; i--)
			{
				var c = openChests[i];
				if (c.visibleBehaviour.IsVisible)
				{
					// Each chest queries fog only on frames where frameCount % 10 matches its
					// index % 10, which spreads the checks. For example, index 13 checks on frames
					// 3, 13, 23 and so on.
					if (Time.frameCount % 10 == (i % 10))
					{
						c.lastVisible = gameManager.FogOfWarManager.PointIsVisible(c.ChestBox.transform.position + new Vector3(0, 0.4f, 0));
					}

					// Opacity moves toward 1 or 0 at 3 per second, so a full fade takes about 0.33
					// seconds.
					float maxOpacity = Mathf.MoveTowards(c.transparency, c.lastVisible ? 1 : 0, Time.deltaTime * 3);
					if (maxOpacity != c.transparency)
					{
						if (maxOpacity != 0.0f)
						{
							// Reaching exactly 1 restores opaque materials. Leaving 0 or 1
							// switches them to transparent mode before the opacity is set.
							// Reaching 0 only records the value.
							if (maxOpacity == 1.0f)
							{
								foreach (var m in c.materials)
									TransparencyManager.MakeOpaque(m);
							}
							else
							{
								if (c.transparency == 0.0f)
								{
									foreach (var m in c.materials)
										TransparencyManager.MakeTransparent(m);
								}
								else if (c.transparency == 1.0f)
								{
									foreach (var m in c.materials)
										TransparencyManager.MakeTransparent(m);
								}
								foreach (var m in c.materials)
									TransparencyManager.SetOpacity(m, maxOpacity);
							}
						}
						c.transparency = maxOpacity;
					}
				}
			}
			foreach (var c in chests.Values)
			{
				if (c.visibleBehaviour.IsVisible)
				{
					// Live chests stagger their fog checks by Id instead of list index.
					if (Time.frameCount % 10 == (c.Id % 10))
					{
						c.lastVisible = gameManager.FogOfWarManager.PointIsVisible(c.ChestBox.transform.position + new Vector3(0, 0.4f, 0));
					}
					float maxOpacity = Mathf.MoveTowards(c.transparency, c.lastVisible ? 1 : 0, Time.deltaTime * 3);
					if (maxOpacity != c.transparency)
					{
						if (maxOpacity != 0.0f)
						{
							if (maxOpacity == 1.0f)
							{
								foreach (var m in c.materials)
									TransparencyManager.MakeOpaque(m);
							}
							else
							{
								if (c.transparency == 0.0f)
								{
									foreach (var m in c.materials)
										TransparencyManager.MakeTransparent(m);
								}
								else if (c.transparency == 1.0f)
								{
									foreach (var m in c.materials)
										TransparencyManager.MakeTransparent(m);
								}
								foreach (var m in c.materials)
									TransparencyManager.SetOpacity(m, maxOpacity);
							}
						}
						c.transparency = maxOpacity;
					}
				}

				// Selection works as it does for anomalies: the last chest within openDistance
				// wins, and the previous candidate is reset.
				if (avatarController != null)
				{
					if ((avatarController.character.transform.position - c.ChestBox.transform.position).sqrMagnitude < gameManager.chestLootSettings.openDistance * gameManager.chestLootSettings.openDistance)
					{
						if (nearestAvailableForOpenChest != null && nearestAvailableForOpenChest != c)
						{
							nearestAvailableForOpenChest.OpenProgress = 0;
						}

						nearestAvailableForOpenChest = c;
					}
				}
				else
				{
					nearestAvailableForOpenChest = null;
				}
				
			}

			if (nearestChest != null && nearestChest != nearestAvailableForOpenChest)
			{
				nearestChest.OpenProgress = 0;
			}

			if (avatarController != null && nearestAvailableForOpenChest != null)
			{
				Vector3 pos = avatarController.character.transform.position;
				if ((pos - lastPlayerPos).sqrMagnitude < gameManager.chestLootSettings.maxMoveSpeedForOpen * gameManager.chestLootSettings.maxMoveSpeedForOpen)
				{
					// Opening takes openTime seconds of standing still; with openTime 1.5 at 60
					// fps, each frame adds about 0.011.
					nearestAvailableForOpenChest.OpenProgress += Time.deltaTime / gameManager.chestLootSettings.openTime;
					if (nearestAvailableForOpenChest.OpenProgress >= 1f)
					{
						// Items are dropped before RemoveChest, while the chest is still in
						// chests, so DropChestItems can see its isBad flag and place the mine.
						gameManager.RequestChestOpen(nearestAvailableForOpenChest.Id);
						DropChestItems(nearestAvailableForOpenChest.Id, nearestAvailableForOpenChest.rarity, nearestAvailableForOpenChest.ChestBox.transform.position);
						OnLocalPlayerOpenChest?.Invoke(nearestAvailableForOpenChest.rarity, nearestAvailableForOpenChest.isBad);

						RemoveChest(nearestAvailableForOpenChest.Id);
						nearestAvailableForOpenChest = null;
					}
				}
				else
				{
					nearestAvailableForOpenChest.OpenProgress = 0;
				}

				lastPlayerPos = pos;
			}
		}

		/// <summary>
		/// The dictionary indexer throws for an unknown id. The order of steps matches Update so
		/// the bad-chest check still finds the chest.
		/// </summary>
		internal void UnpackChest(int id)
		{
			var chest = chests[id];
			gameManager.RequestChestOpen(id);
			DropChestItems(id, chest.rarity, chest.ChestBox.transform.position);
			RemoveChest(id);
		}

		/// <summary>
		/// The same seed gives the same spawn points and rarities. The bad flag uses
		/// UnityEngine.Random instead, so it does not follow the seed.
		/// </summary>
		internal void ResetChests()
		{
			ulong seed = this.gameManager.random.GetSeed();
			RNGState random = default;
			RandomXoroshiro.Seed(ref random, seed);

			Transform root = GameObject.Find("ChestSpawnPoints").transform;
			int count = root.childCount;
			var transforms = new List<Transform>(count);
			for (int i = 0; i < count; i++)
			{
				transforms.Add(root.GetChild(i));
			}

			// Easy mode uses every spawn point. Otherwise, for example, 40 points with pointAmount
			// 0.6 give 24 chests, and badChestAmount 0.1 then allows 2 bad ones.
			int chestAmount = Mathf.FloorToInt((gameManager.IsEasyMode ? 1 : gameManager.chestLootSettings.pointAmount) * count);
			chestAmount = Mathf.Clamp(chestAmount, 0, count);
			int badChestAmount = Mathf.FloorToInt(chestAmount * gameManager.chestLootSettings.badChestAmount);
			
			// generate probabilities
			var probabilities = new List<float>(50);
			float val = 0;
			// Easy mode thresholds give rarity indices 0, 1 and 2 with chances of 45%, 35% and
			// 20%. Otherwise the cumulative sums follow chestSettings order, and the list index is
			// cast to Rarity, so that order must match Rarity's numbering.
			if (gameManager.IsEasyMode)
			{
				badChestAmount = 0;
				val = 1f;
				probabilities.Add(0.45f);
				probabilities.Add(0.8f);
				probabilities.Add(1.0f);
			}
			else
			{
				for (int i = 0; i < gameManager.chestLootSettings.chestSettings.Length; i++)
				{
					var chestSetting = gameManager.chestLootSettings.chestSettings[i];
					val += chestSetting.probability;
					probabilities.Add(val);
				}
			}
			int id = 1;
			while (chestAmount-- > 0)
			{
				// Removing the chosen point draws spawn points without replacement.
				int index = RandomXoroshiro.NextInt(ref random, transforms.Count);
				Transform t = transforms[index];
				transforms.RemoveAt(index);
				// With settings 0.5, 0.3 and 0.2, the thresholds are 0.5, 0.8 and 1.0, so a chance
				// of 0.62 picks index 1.
				float chance = RandomXoroshiro.NextFloat(ref random) * val;
				int probabilityIndex = -1;
				for (int i = 0; i < probabilities.Count; i++)
				{
					if (chance < probabilities[i])
					{
						probabilityIndex = i;
						break;
					}
				}
				// Each chest is bad with probability badChestAmount until the quota runs out, so
				// fewer bad chests than the quota can appear.
				bool isBad = badChestAmount > 0 && Random.value <= gameManager.chestLootSettings.badChestAmount;
				if (isBad)
				{
					badChestAmount--;
				}
				CreateChest(id++, (Rarity)probabilityIndex, t.position, t.rotation, isBad);
			}
		}
		
		void CreateChest(int id, Rarity rarity, Vector3 pos, Quaternion rot, bool isBad)
		{
			chests[id] = new Chest(id, rarity, pos, rot, isBad);
		}
		void CreateChest(int id, int chestDataIndex, Vector3 pos, Quaternion rot)
		{
			chests[id] = new Chest(id, chestDataIndex, pos, rot);
		}

		/// <summary>
		/// The chest object stays in the scene and keeps fading through openChests. Any player
		/// weapon info for the id is dropped.
		/// </summary>
		void RemoveChest(int id)
		{
			if (chests.ContainsKey(id))
			{
				var chest = chests[id];
				chests[id].Open();
				chests.Remove(id);
				openChests.Add(chest);
			}
			if (playerChestInfo.ContainsKey(id))
			{
				playerChestInfo.Remove(id);
			}
		}

		/// <summary>
		/// Raises the drop point by 0.1. It drops player weapons first and sets a mine for bad
		/// chests, then rolls between minAmount and maxAmount items inclusive; for example, 2 and 4
		/// give 2, 3 or 4 items. Integer Random.Range excludes its maximum, hence the + 1.
		/// </summary>
		internal void DropChestItems(int id, Rarity rarity, Vector3 pos)
		{
			pos.y += 0.1f;

			if (playerChestInfo.ContainsKey(id))
			{
				var psi = playerChestInfo[id];
				if (psi.weapon1 >= 0)
				{
					gameManager.RequestItemDrop(psi.weapon1, pos, true);
				}

				if (psi.weapon2 >= 0)
				{
					gameManager.RequestItemDrop(psi.weapon2, pos, true);
				}
			}

			if (chests.ContainsKey(id) && chests[id].isBad)
			{
				gameManager.mineManager.SetMine(pos, gameManager.ItemManager.ChestMineItemId, -4);
			}

			if (!chestDropInfo.ContainsKey(rarity))
			{
				Debug.LogError("No items can drop from " + rarity + " chest!");
				return;
			}
			var xq = chestDropInfo[rarity];
			var info = gameManager.chestLootSettings.chestSettings.FirstOrDefault(c => c.rarity == rarity);
			int dropAmount = Random.Range(info.minAmount, info.maxAmount + 1);
			while (dropAmount-- > 0)
			{
				// Генерируем шанс
				float chance = Random.Range(0f, xq.Last().probability);
				int itemId = -1;
				for (int i = 0; i < xq.Count; i++)
				{
					if (chance < xq[i].probability)
					{
						itemId = xq[i].itemId;
						break;
					}
				}

				gameManager.RequestItemDrop(itemId, pos, true);
			}

			// One anomaly item and one part item are added for as long as the local counts stay
			// below their maximums.
			if (gameManager.localResourceDrop.GatheredAnomaliesCount <
				gameManager.localResourceDrop.GetMaxAnomaliesAmount())
			{
				gameManager.RequestItemDrop(gameManager.ItemManager.AnomalyItemId, pos, true);
			}

			if (gameManager.localResourceDrop.GatheredPartsCount <
				gameManager.localResourceDrop.GetMaxPartsAmount())
			{
				gameManager.RequestItemDrop(gameManager.ItemManager.PartItemId, pos, true);
			}
		}

		/// <summary>
		/// probability is the running cumulative sum up to this item, not the item's own chance.
		/// </summary>
		private class ChestDropInfo
		{
			public float probability;
			public int itemId;
		}
		
		private class PlayerChestDropInfo
		{
			public int weapon1;
			public int weapon2;
		}
	}
}
