/*
 * Runs the client side of a networked match. Incoming packets become avatar, bot, loot, mine,
 * projectile, chest and vehicle changes, and the local avatar and locally simulated bots are
 * packed back into packets. The constructor only queues a loading step, which builds the helper
 * managers and registers one handler per PacketKind. Update then works on fixed unscaled-time
 * intervals: an Init request each second until the Init reply sets IsReady, then sync,
 * retransmission, avatar and bot state, and game events. Most packets share a bit layout between a
 * Send or Request method and an On method, so a change to one side must be matched on the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Analytics;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.HUD;
using Client.Game.Items;
using Client.Lobby.Character;
using Client.MonoBehaviours;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Protocol;
using UnityEngine;

namespace Client.Game
{
	internal class MultiplayerGameManager : GameManager
	{
		internal class GameInfo
		{
			public List<Vector3> zoneCenters = new List<Vector3>();
		}

		/// <summary>
		/// Negative sentinels. NodeDamageSource is compared with a shooter id and KneeDamagePoint
		/// with a weapon id. SendPlayerHit and RequestHitBot test for them before a weapon id is
		/// used as an index into the item table.
		/// </summary>
		private const int NodeDamageSource = -4;
		private const int KneeDamagePoint = -6;

		private HUD.LandingScreen landingScreen;
		private PlayerNetworkPredictionManager playerNetworkPredictionManager;
		private VehicleNetworkSyncManager vehicleNetworkSyncManager;

		/// <summary>
		/// Sequence number written into most retransmitted packets. It is shared by every packet
		/// kind and incremented on each write, so the first such packet carries 1. A SecurePacket
		/// resends the same bytes, so every resend carries the same number.
		/// </summary>
		private int serverPacketNumber = 1;

		internal readonly Network.Game.IGameNetwork gameNetwork;
		internal readonly MatchInfo matchInfo;

		/// <summary>
		/// Counter of the last ClientState packet that was applied. Starting at -1 lets the first
		/// packet through, since any counter of 0 or more is larger.
		/// </summary>
		private int lastReceivedPacketClient = -1;
		/// <summary>
		/// Set to the packet's knockCount at the end of OnDeathLog. On the next packet, entries
		/// whose index is below it are read but skipped.
		/// </summary>
		private int lastReceivedPacketDeathLog = -1;

		/// <summary>
		/// Bot death log index acknowledged through ClientState for the local peer. It stays -1
		/// until the first such packet arrives, and while it is -1 SendBotDeathLog sends nothing.
		/// </summary>
		private int lastAcknowledgedBotDeathLog = -1;

		private bool initMessageRecieved = false;
		private bool localGameOver;

		/// <summary>
		/// Packets that have been sent once and are waiting for more sends. Update works through
		/// this list; see SendSecurePacket and SecurePacket.
		/// </summary>
		private List<SecurePacket> securePackets = new List<SecurePacket>(64);

		internal override int LocalClientId
		{
			get { return gameNetwork.LocalPlayer; }
		}

		internal override PlayerInfo[] Clients
		{
			get { return gameNetwork.MatchPlayers; }
		}

		internal override PlayerInfo LocalClient
		{
			// Returns null when there is no network or no player list. Otherwise it scans the
			// players from the end and returns the first entry whose peerId matches the local
			// peer, or null if none does.
			get
			{
				if (gameNetwork == null || gameNetwork.MatchPlayers == null || gameNetwork.MatchPlayers.Length == 0)
					return null;

				for (int i = gameNetwork.MatchPlayers.Length - 1; i >= 0; i--)
				{
					if (gameNetwork.MatchPlayers[i].peerId == gameNetwork.LocalPlayer)
						return gameNetwork.MatchPlayers[i];
				}

				return null;
			}
		}

		internal bool InitMessageRecieved
		{
			get { return initMessageRecieved; }
		}

		internal bool CheckMatch(string matchId)
		{
			return matchInfo.matchId == matchId;
		}

		internal int PassiveAbilitiesReceived { get; private set; }

		/// <summary>
		/// Ring buffer of the last LatencyBufferSize one-way latency samples written by OnSync. The
		/// write index is the running counter masked with LatencyBufferMask. This works only
		/// because the size is a power of two: with 16, counter 17 lands in slot 1.
		/// </summary>
		private float[] latencyBuffer = new float[LatencyBufferSize];

		internal float Latency
		{
			get
			{
				// Averages only the slots filled so far. After 3 syncs it averages 3 samples; from
				// the 16th sync on it always averages all 16, the newest having overwritten the
				// oldest. Before any sync it returns 0.
				int validElemCount = Mathf.Min(latencyBufferCounter, LatencyBufferSize);

				if (validElemCount == 0) return 0;

				float latency = 0;
				for (int i = 0; i < validElemCount; i++)
				{
					latency += latencyBuffer[i];
				}

				return latency / validElemCount;
			}
		}

		private float serverTime;
		private float serverTimeOffset;
		private float lastSyncPacketReceiveTime;
		private const int LatencyBufferSize = 16;
		private const int LatencyBufferMask = LatencyBufferSize - 1;
		private int latencyBufferCounter = 0;
		private float displayedServerTime = 0;
		private AnalyticsSender analyticsSender;
		internal int syncSent = 0;
		internal int syncReceived = 0;
		internal float lastSyncReceived = 0;

		private CharacterUpgradeInfo characterUpgradeInfo;

		Vector3 localAvatarSpawnPos;
		float localAvatarSpawnRot;

		internal override float GameTime
		{
			// Stays 0 until OnSync has set serverTime. After that it is local level time plus the
			// offset measured by OnSync. Because of the Mathf.Max, a new offset that pulls the
			// clock back cannot make the returned time go backwards: it holds its value until
			// local time catches up.
			get
			{
				if (serverTime == 0)return 0;
				displayedServerTime = Mathf.Max(displayedServerTime, Time.timeSinceLevelLoad + serverTimeOffset);
				return displayedServerTime;
			}
		}

		internal bool IsReady { get; private set; }
		internal bool IsDisconnected { get; set; }

		/// <summary>
		/// Only plain state is set here. Work that needs the HUD and the scene is queued in
		/// LoadingSteps and runs later with the finished GameManager. The match-result handler is
		/// attached at once, which is why ProcessMatchResult checks InitComplete itself.
		/// </summary>
		internal MultiplayerGameManager(ILobbyNetwork lobbyNetwork, IGameNetwork gameNetwork, MatchInfo matchInfo)
			: base(GameMode.Normal, matchInfo.mapIndex)
		{
			this.gameNetwork = gameNetwork;
			this.matchInfo = matchInfo;
			this.IsReady = false;
			this.IsEasyMode = matchInfo.isTutorial;

			// Seeds the shared random generator from the match id, so every client in the same
			// match starts from the same seed.
			random.SetSeed(matchInfo.matchId);

			// The loading step creates the landing screen, the disconnect window, and the
			// prediction and vehicle sync managers before any handler is registered. Handlers such
			// as OnAvatarState use those managers, so this order keeps packets from reaching them
			// before they exist.
			LoadingSteps.Enqueue((GameManager gameManager) =>
			{
				var gm = gameManager as MultiplayerGameManager;

				landingScreen = new HUD.LandingScreen(this);
				UnityEngine.Object.Instantiate(Resources.Load<DisconnectWindow>("Prefabs/UI/HUD/DisconnectWindow"), gm.HUD.canvas.transform, false).multiplayerGameManager = gm;

				gm.playerNetworkPredictionManager = new PlayerNetworkPredictionManager(gm);
				gm.vehicleNetworkSyncManager = new VehicleNetworkSyncManager(gm);

				gm.gameNetwork.SetPlayersHandlers(null, gm.OnPlayerDisconnect);
				// Every incoming packet of any kind refreshes this time. Update marks the game
				// busy when nothing has arrived for more than two seconds.
				gm.gameNetwork.SetAnyPacketHandler(packet =>
				{
					lastSyncPacketReceiveTime = Time.unscaledTime;
				});

				gm.gameNetwork.SetHandler(PacketKind.AvatarState, gm.OnAvatarState);
				gm.gameNetwork.SetHandler(PacketKind.ClientState, gm.OnClientState);

				gm.gameNetwork.SetHandler(PacketKind.LootState, gm.OnLootState);

				gm.gameNetwork.SetHandler(PacketKind.DeathLog, gm.OnDeathLog);

				gm.gameNetwork.SetHandler(PacketKind.Grenade, gm.OnProjectile);

				gm.gameNetwork.SetHandler(PacketKind.GrenadeInterruption, gm.OnProjectileInterruption);

				gm.gameNetwork.SetHandler(PacketKind.Mine, gm.OnMine);
				gm.gameNetwork.SetHandler(PacketKind.MineExplosion, gm.OnMineExplosion);

				gm.gameNetwork.SetHandler(PacketKind.AirdropOpen, gm.OnAirdropOpen);

				gm.gameNetwork.SetHandler(PacketKind.ChestOpen, gm.OnChestOpen);
				gm.gameNetwork.SetHandler(PacketKind.ChestDrop, gm.OnChestDrop);

				gm.gameNetwork.SetHandler(PacketKind.AnomalyGather, gm.OnAnomalyGather);

				gm.gameNetwork.SetHandler(PacketKind.Init, gm.OnInit);
				gm.gameNetwork.SetHandler(PacketKind.Sync, gm.OnSync);

				gm.gameNetwork.SetHandler(PacketKind.BotState, gm.OnBotState);
				gm.gameNetwork.SetHandler(PacketKind.RemoteBotHit, gm.OnRemoteBotHit);

				gm.gameNetwork.SetHandler(PacketKind.Echo, gm.OnEchoPos);

				gm.gameNetwork.SetHandler(PacketKind.GameEvent, gm.ProcessServerGameEvent);

				gm.VehicleManager.OnVehicleHit += gm.SendVehicleHit;
				gm.VehicleManager.OnVehicleCollision += gm.SendVehicleCollision;

				// Ties the map-opened and chest-opened events to analytics and to the game event
				// manager. Stop removes the chest subscriptions.
				HUD.map.OnEnabled += analyticsSender.SendMapOpened;

				ChestManager.OnLocalPlayerOpenChest += analyticsSender.SendChestOpened;
				ChestManager.OnLocalPlayerOpenChest += gameEventManager.ChestOpened;

				NotificationManager.ShowFirstChestMessage();
			});

			gameNetwork.OnMatchResultReceived += ProcessMatchResult;

			IsDisconnected = false;

			characterUpgradeInfo = lobbyNetwork.CharacterUpgradeInfo;
			analyticsSender = new AnalyticsSender(this, lobbyNetwork, gameNetwork);

			Main.GameEventManager.SetCurrentMatchId(matchInfo.matchId);
			QuestProgressManager.FillObservableEvents(lobbyNetwork);
		}

		/// <summary>
		/// Detaches the vehicle, match-result and chest handlers before base.Stop so that no
		/// callback reaches this manager while it is being torn down. Only after that does it
		/// disconnect and drop all packet handlers.
		/// </summary>
		internal override void Stop()
		{
			VehicleManager.OnVehicleHit -= SendVehicleHit;
			VehicleManager.OnVehicleCollision -= SendVehicleCollision;
			gameNetwork.OnMatchResultReceived -= ProcessMatchResult;

			ChestManager.OnLocalPlayerOpenChest -= analyticsSender.SendChestOpened;
			ChestManager.OnLocalPlayerOpenChest -= gameEventManager.ChestOpened;

			base.Stop();

			gameNetwork.Disconnect();
			gameNetwork.ClearHandlers();
		}

		void OnPlayerDisconnect(int playerId)
		{
		}

		private AvatarController SpawnAvatar(int peerId)
		{
			// Looks the peer up in the match player list. If it is missing, the exception text
			// lists every player's peer id, name and player id to help diagnose the mismatch.
			PlayerInfo playerInfo = gameNetwork.MatchPlayers.FirstOrDefault(p => p.peerId == peerId);

			if (playerInfo == null)
			{
				string str = "";
				foreach (var pl in gameNetwork.MatchPlayers)
				{
					str += "[" + pl.peerId + " " + pl.name + " " + pl.playerId + "] ";
				}
				throw new Exception("Could not find player in match players! Player peer id: " + peerId + " Match players: " + str);
			}

			// For players the avatar id and the peer id are the same value; bots use a separate id
			// range (see BotManager.BotAvatarIdOffset in OnDeathLog).
			AvatarController avatarController = AvatarRespawn(peerId, peerId, playerInfo.characterType);
			// Parks the new character well above the origin and turns off local transform
			// simulation. Remote avatars are then placed only by network data from
			// PlayerNetworkPredictionManager.
			avatarController.character.transform.position = new Vector3 (0, 100, 0); // hide input puppet
			avatarController.IsEnabledLocalTransformSimulation = false;

			if (peerId == gameNetwork.LocalPlayer)
			{
				AvatarManager.SetLocalAvatar(avatarController);
				HUD.respawnTimer.Hide();
				// The local avatar starts 25 units above the position stored by SpawnLocalAvatar
				// and then enters the parachute state at the end of this branch.
				avatarController.character.transform.position = localAvatarSpawnPos + Vector3.up*25;
				// In easy mode the start point is the child of PlayerSpawnPoints whose zoneId
				// matches the zone chosen on the map. If none matches, the stored spawn position
				// stays.
				if (IsEasyMode)
				{
					//avatar position
					Transform spawnPointsHolder = GameObject.Find("PlayerSpawnPoints").transform;
					int numChildren = spawnPointsHolder.childCount;
					Transform spawnPoint = null;
					for (int i = 0; i < numChildren; i++)
					{
						var spPoint = spawnPointsHolder.GetChild(i).GetComponent<SpawnPoint>();
						if (spPoint == null)
							continue;
						if (spPoint.zoneId == MapButton.ZoneId)
						{
							spawnPoint = spPoint.transform;
							break;
						}
					}

					if (spawnPoint != null)
						avatarController.character.transform.position = spawnPoint.position + Vector3.up * 25;

					// Zone 0 is passed on as 1 when the easy-mode loot is chosen.
					LootManager.SetEasyModeItems(MapButton.ZoneId == 0? 1: MapButton.ZoneId);

					// Requests the damage-reduction buff with a send count of 60 instead of the
					// default 2. SendSecurePacket sends it once at once, and Update repeats it
					// every 0.15 s for about nine seconds.
					IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.ApplyBuff, PacketDeliveryIntent.UnreliableSequenced, false);
					packet.WriteInt(serverPacketNumber++);
					packet.WriteInt(ItemManager.DamageReductionItemId);
					SendSecurePacket(packet, 60);
				}
				else
				{
					// Outside easy mode the character, its wish direction and the camera all take
					// the yaw from SpawnLocalAvatar, so the player starts facing the chosen
					// direction.
					avatarController.character.transform.rotation = Quaternion.Euler(0, localAvatarSpawnRot, 0);
					avatarController.WishDirection = avatarController.character.transform.forward;
					CameraController.SetRot(localAvatarSpawnRot);
				}

				avatarController.Parachute();
			}

			return avatarController;
		}

		private void SpawnVehicles()
		{
			// Vehicle ids are 1-based and follow the child order of VehicleSpawnPoints, so the
			// first child is vehicle 1. Every client builds the same ids from the same scene,
			// which lets the ids in packets match. Each vehicle also starts with a zero-velocity
			// sync record at its spawn pose.
			Transform vehicleSpawnPointsTransform = GameObject.Find("VehicleSpawnPoints").transform;
			int spawnPointsCount = vehicleSpawnPointsTransform.childCount;
			int maxVehicleHealth = Settings.Instance.vehicleSettings.maxHealth;

			for (int i = 0; i < spawnPointsCount; i++)
			{
				Vector3 pos = vehicleSpawnPointsTransform.GetChild(i).transform.position;
				Quaternion rot = vehicleSpawnPointsTransform.GetChild(i).transform.rotation;
				VehicleManager.CreateVehicle(i + 1, pos, rot, maxVehicleHealth);
				vehicleNetworkSyncManager.UpdateNotControlledVehicleNetworkData(i + 1, pos, rot, Vector3.zero);				
			}
		}

		/// <summary>
		/// Sends the packet at once without disposing it, then queues it. Update resends it every
		/// 0.15 s. Each flush decrements sendCount; while the count stays above zero the packet is
		/// resent as it is, and when it reaches zero the final send uses Send and the entry is
		/// dropped. With the default of 2, the packet goes out three times in all.
		/// </summary>
		private void SendSecurePacket(IOutgoingPacket packet, int sendCount = 2)
		{
			SecurePacket sp = new SecurePacket();
			sp.packet = packet;
			sp.sendCount = sendCount;
			sp.packet.SendWithoutDispose();
			securePackets.Add(sp);
		}

		private void OnEchoPos(IIncomingPacket packet)
		{
		}

		/// <summary>
		/// Applies a remote player's periodic state packet, the counterpart of the avatar-state
		/// section of Update. It reads the info word, passives and equipment, then a state-specific
		/// tail whose layout depends on the state. Packets from this client are ignored.
		/// </summary>
		private void OnAvatarState(IIncomingPacket packet)
		{
			int senderPeerId = packet.Sender;

			if (senderPeerId == LocalClientId)
				return;

			float timestamp = packet.ReadFloat();

			int info = packet.ReadInt();
			// Info word layout: bits 0 to 3 hold the state, bits 4 to 6 the buttons, bit 15 the
			// has-player flag and bit 16 sprint. For example, info 0x18013 gives state 3, buttons
			// 1, has-player set and sprint set.
			AvatarController.State state = (AvatarController.State)(byte)(info & 15);
			Buttons buttons = (Buttons)(byte)(info >> 4 & 7);
			bool isSprint = (info >> 16 & 1) == 1;

			AvatarController avatarController = AvatarManager.GetAvatar(senderPeerId);

			// The packet is dropped without further reading if the avatar is missing or dead, if
			// bit 15 says the sender had no avatar, or if the state is 0. In those cases Update on
			// the sender wrote no further fields.
			if (avatarController == null || avatarController.Health <= 0 || (info >> 15 & 1) == 0 || (byte)state == 0)
				return;

			avatarController.SetSprintForRemoteAvatar(isSprint);

			// passives update (not sprint flag)
			{
				// The passive hash packs up to four passive skill ids, each stored as id plus 1 in
				// its own byte (see Update). The passives are rebuilt only when the hash changes.
				var passiveHash = packet.ReadInt();
				if (avatarController.passiveHash != passiveHash)
				{
					avatarController.InitPassives(passiveHash);
				}
			}

			// equipment of avatar
			{
				var hash = packet.ReadInt();
				// Equipment is not updated while the avatar is in the Gush state. For hash
				// decoding, the low byte is the primary item plus 1 and the top byte the secondary
				// item plus 1, so 0 decodes to -1.
				if (avatarController.Equipment.itemHash != hash && state != AvatarController.State.Gush)
				{
					int primarySlotItemInHash = (hash & 0xFF) - 1;
					int secondarySlotItemInHash = (((hash >> 24) & 0xFF)) - 1;
					// When the new primary equals the current secondary and the new secondary
					// equals the current primary, the change is a weapon swap. A swap is played as
					// a switch instead of a plain re-equip, and isPrimaryOnLeft is flipped to
					// follow it.
					if (primarySlotItemInHash == avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon)
						&& secondarySlotItemInHash == avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon))
					{
						if (avatarController.CurWeaponState == AvatarController.WeaponState.Ready)
						{
							avatarController.Equipment.EquipFromHash(hash);
							avatarController.CalculateAttributes();
							avatarController.ResetWeapon();

							avatarController.character.isPrimaryOnLeft = !avatarController.character.isPrimaryOnLeft;
						}
						else if (avatarController.CurWeaponState == AvatarController.WeaponState.SwitchPreparation)
						{
							// During SwitchPreparation the new hash is applied at once. The state
							// is set back to SwitchPreparation after ResetWeapon so the switch
							// still in progress continues.
							avatarController.Equipment.EquipFromHash(hash);
							avatarController.CalculateAttributes();
							avatarController.ResetWeapon();
							avatarController.CurWeaponState = AvatarController.WeaponState.SwitchPreparation;

							avatarController.character.isPrimaryOnLeft = !avatarController.character.isPrimaryOnLeft;
						}
						else if (avatarController.CurWeaponState != AvatarController.WeaponState.SwitchDisarment)
						{
							// In any other weapon state except SwitchDisarment, the swap is
							// started as a normal weapon switch animation.
							avatarController.SwitchWeapon();
						}
					}
					else
					{
						avatarController.Equipment.EquipFromHash(hash);
						avatarController.CalculateAttributes();
						avatarController.ResetWeapon();
					}
				}
			}

			if (state == AvatarController.State.Foot || state == AvatarController.State.Knee)
			{
				// An avatar that is being finished ignores Foot and Knee updates. No later branch
				// matches these states, so the rest of the packet goes unread.
				if (avatarController.CurrentState != AvatarController.State.Finishing)
				{
					if (avatarController.CurrentState == AvatarController.State.InVehicle)
						avatarController.LeaveFromVehicle();

					if (avatarController.CurrentState == AvatarController.State.UsingConsumable)
						avatarController.StopUsingConsumable();

					if (state == AvatarController.State.Knee)
						avatarController.SetKneeState();
					else
						avatarController.RiseFromKnees();

					// The Foot and Knee tail holds position, velocity, a 16-bit yaw and a word
					// with the hidden flag at bit 16 and the weapon state at bits 17 to 19.
					// Position is read through PacketTemplates with MapOffset, matching
					// WriteWorldPosition in Update.
					Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
					Vector3 velocity = packet.ReadVector3();
					Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
					int hidden = packet.ReadInt();
					bool isHidden = (hidden >> 16 & 1) == 1;
					AvatarController.WeaponState weaponState = (AvatarController.WeaponState)(byte)(hidden >> 17 & 7);

					playerNetworkPredictionManager.UpdateAvatarNetworkData(senderPeerId, timestamp, worldPosition, wishDirection, velocity, buttons, state, isHidden);
					avatarController.SetRemoteWeaponState(weaponState);
					return;
				}
			}

			if (state == AvatarController.State.InVehicle)
			{
				// Vehicle word: bits 0 to 7 are the vehicle id and bits 8 to 23 the seat id,
				// mirroring the InVehicle branch of Update. Only the driver seat, seat 1, carries
				// a vehicle pose.
				int data = packet.ReadInt();
				int vehicleSeatId = data >> 8 & 0xFFFF;
				int vehicleId = data & 0xFF;

				//1th seat is driver
				if (vehicleSeatId == 1)
				{
					Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
					Vector3 rotation = packet.ReadVector3();
					Vector3 velocity = packet.ReadVector3();
					int controls = packet.ReadInt();
					Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(vehicleId);

					// An avatar shown in another vehicle is taken out first. A walking avatar then
					// boards the reported vehicle and that packet's pose is not applied. Only an
					// avatar already in the vehicle feeds its pose to the vehicle sync manager.
					if (avatarController.CurrentState == AvatarController.State.InVehicle && avatarController.VehicleId != vehicleId)
						avatarController.LeaveFromVehicle();

					if (avatarController.CurrentState != AvatarController.State.InVehicle)
					{
						if (vehicle != null && avatarController.CurrentState == AvatarController.State.Foot)
						{
							avatarController.EnterInVehicle(vehicle, vehicleSeatId);
							return;
						}
					}
					else if (vehicle != null)
					{
						vehicleNetworkSyncManager.UpdateControlledVehicleNetworkData(vehicleId, worldPosition, Quaternion.Euler(rotation), velocity, controls);
						return;
					}
				}
			}
			else if (state == AvatarController.State.UsingConsumable)
			{
				if (avatarController.CurrentState == AvatarController.State.InVehicle)
					avatarController.LeaveFromVehicle();

				Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
				Vector3 velocity = packet.ReadVector3();
				Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
				int hidden = packet.ReadInt();
				bool isHidden = (hidden >> 16 & 1) == 1;
				playerNetworkPredictionManager.UpdateAvatarNetworkData(senderPeerId, timestamp, worldPosition, wishDirection, velocity, buttons, state, isHidden);

				int consumeItemId = packet.ReadInt();
				float consumeTime = packet.ReadFloat();
				byte consumableUsage = (byte)packet.ReadInt();

				// A consumable is started only when the avatar is not already using one and the
				// sender's usage index differs from the last one applied. Repeated packets for the
				// same use therefore do not restart it.
				if(avatarController.CurrentState != AvatarController.State.UsingConsumable 
				&& avatarController.consumableUsageIndex != consumableUsage)
				{
					avatarController.chosenConsumable = consumeItemId;
					avatarController.UseConsumable(consumeTime);
					avatarController.consumableUsageIndex = consumableUsage;
				}
			}
			else if (state == AvatarController.State.Gush)
			{
				if (avatarController.CurrentState == AvatarController.State.InVehicle)
					avatarController.LeaveFromVehicle();

				Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
				Vector3 velocity = packet.ReadVector3();
				Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
				playerNetworkPredictionManager.UpdateAvatarNetworkData(senderPeerId, timestamp, worldPosition, wishDirection, velocity, buttons, state, false);

				int consumeItemId = packet.ReadInt();
				float consumeTime = packet.ReadFloat();
				// The gush starts only when the avatar is not already in Gush and the item differs
				// from the one being applied.
				if(avatarController.CurrentState != AvatarController.State.Gush 
				&& avatarController.consumableInApply != consumeItemId)
					avatarController.ApplyGush(consumeItemId, consumeTime);
			}
			else if (state == AvatarController.State.Parachute)
			{
				if (avatarController.CurrentState == AvatarController.State.InVehicle)
					avatarController.LeaveFromVehicle();

				Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
				Vector3 velocity = packet.ReadVector3();
				Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());

				playerNetworkPredictionManager.UpdateAvatarNetworkData(senderPeerId, timestamp, worldPosition, wishDirection, velocity, buttons, state, false);
				if(avatarController.CurrentState != AvatarController.State.Parachute)
					avatarController.Parachute();
			}
			else if(state == AvatarController.State.Stunned)
			{
				if (avatarController.CurrentState == AvatarController.State.InVehicle)
					avatarController.LeaveFromVehicle();

				Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
				Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());

				playerNetworkPredictionManager.UpdateAvatarNetworkData(senderPeerId, timestamp, worldPosition, wishDirection, Vector3.zero, buttons, state, false);
			} 
			else if(state == AvatarController.State.Dash
				 || state == AvatarController.State.Roll) {
				if (avatarController.CurrentState == AvatarController.State.InVehicle)
					avatarController.LeaveFromVehicle();

				Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
				Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());

				playerNetworkPredictionManager.UpdateAvatarNetworkData(senderPeerId, timestamp, worldPosition, wishDirection, Vector3.zero, buttons, state, false);
			}
			else if (state == AvatarController.State.Finishing)
			{
				ProcessFinishingStatePacket(packet);
			}
		}

		/// <summary>
		/// Applies a bot state packet sent by the peer that simulates the bot, the counterpart of
		/// SendBotsState. The sender's own avatar must exist, be alive and have a nonzero state, or
		/// the packet is ignored. If the bot is unknown, a remote bot is created from the packet.
		/// </summary>
		private void OnBotState(IIncomingPacket packet)
		{
			int senderPeerId = packet.Sender;

			if (senderPeerId == LocalClientId)
				return;

			AvatarController senderAvatar = AvatarManager.GetAvatar(senderPeerId);

			if (senderAvatar == null || senderAvatar.Health <= 0 || (byte)senderAvatar.CurrentState == 0)
				return;

			float timestamp = packet.ReadFloat();

			int info = packet.ReadInt();

			// Info word: health in bits 20 to 31, armor in bits 12 to 19, state in bits 8 to 11,
			// buttons in bits 4 to 7 and character type in bits 0 to 3. For example, 100 health,
			// 50 armor and state 1 give 0x06432100 with no buttons and character type 0.
			int health = info >> 20 & 4095;
			int armor = info >> 12 & 255;
			AvatarController.State state = (AvatarController.State)(byte)(info >> 8 & 15);
			Buttons buttons = (Buttons)(byte)(info >> 4 & 15);
			CharacterType characterType = (CharacterType)(byte)(info & 15);

			int avatarId = packet.ReadInt();
			AvatarController avatarController = AvatarManager.GetAvatar(avatarId);

			if (avatarController == null)
			{
				avatarController = BotManager.InitRemoteBot(avatarId, senderPeerId, characterType);
				avatarController.IsBot = true;
				avatarController.isRemoteBot = true;
			}

			// For a dead bot (health 0) nothing beyond the info word and id is read. Only health
			// and armor are stored at the end.
			if (avatarController != null && health > 0)
			{
				avatarController.lastReceivedTime = GameTime;

				int equipmentItemHash = packet.ReadInt();
				if (avatarController.Equipment.itemHash != equipmentItemHash)
				{
					int primarySlotItemInHash = (equipmentItemHash & 0xFF) - 1;
					int secondarySlotItemInHash = (((equipmentItemHash >> 24) & 0xFF)) - 1;
					if (primarySlotItemInHash == avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon)
						&& secondarySlotItemInHash == avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon))
					{
						if (avatarController.CurWeaponState == AvatarController.WeaponState.Ready)
						{
							avatarController.Equipment.EquipFromHash(equipmentItemHash);
							avatarController.CalculateAttributes();
							avatarController.ResetWeapon();

							avatarController.character.isPrimaryOnLeft = !avatarController.character.isPrimaryOnLeft;
						}
						else if (avatarController.CurWeaponState == AvatarController.WeaponState.SwitchPreparation)
						{
							avatarController.Equipment.EquipFromHash(equipmentItemHash);
							avatarController.CalculateAttributes();
							avatarController.ResetWeapon();
							avatarController.CurWeaponState = AvatarController.WeaponState.SwitchPreparation;

							avatarController.character.isPrimaryOnLeft = !avatarController.character.isPrimaryOnLeft;
						}
						else if (avatarController.CurWeaponState != AvatarController.WeaponState.SwitchDisarment)
						{
							avatarController.SwitchWeapon();
						}
					}
					else
					{
						avatarController.Equipment.EquipFromHash(equipmentItemHash);
						avatarController.CalculateAttributes();
						avatarController.ResetWeapon();
					}
				}

				if (state == AvatarController.State.Foot || state == AvatarController.State.Knee)
				{
					if (avatarController.CurrentState == AvatarController.State.InVehicle)
					{
						Debug.LogError("Why the hell is he in the truck?");
						avatarController.LeaveFromVehicle();
					}

					// A Knee report puts the bot in the knee state unless it is being finished.
					// Every other case here, including Knee during finishing, calls RiseFromKnees.
					if (state == AvatarController.State.Knee
						&& avatarController.CurrentState != AvatarController.State.Finishing)
						avatarController.SetKneeState();
					else
						avatarController.RiseFromKnees();

					Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
					Vector3 velocity = packet.ReadVector3();
					Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
					int hidden = packet.ReadInt();
					bool isHidden = (hidden >> 16 & 1) == 1;
					AvatarController.WeaponState weaponState = (AvatarController.WeaponState)(byte)(hidden >> 17 & 7);

					playerNetworkPredictionManager.UpdateAvatarNetworkData(avatarId, timestamp, worldPosition, wishDirection, velocity, buttons, state, isHidden);
					avatarController.SetRemoteWeaponState(weaponState);
				}
				else if(state == AvatarController.State.InVehicle)
				{
					Debug.LogError("Why the hell is he in the truck?");
				}
				else if (state == AvatarController.State.UsingConsumable)
				{
					if (avatarController.CurrentState == AvatarController.State.InVehicle)
					{
						avatarController.LeaveFromVehicle();
					}

					Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
					Vector3 velocity = packet.ReadVector3();
					Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
					int hidden = packet.ReadInt();
					bool isHidden = (hidden >> 16 & 1) == 1;
					playerNetworkPredictionManager.UpdateAvatarNetworkData(avatarId, timestamp, worldPosition, wishDirection, velocity, buttons, state, isHidden);

					int consumeItemId = packet.ReadInt();
					float consumeTime = packet.ReadFloat();
					byte consumableUsage = (byte)packet.ReadInt();

					if (avatarController.CurrentState != AvatarController.State.UsingConsumable && avatarController.consumableUsageIndex != consumableUsage)
					{
						avatarController.chosenConsumable = consumeItemId;
						avatarController.UseConsumable(consumeTime);
						avatarController.consumableUsageIndex = consumableUsage;
					}
				}
				else if (state == AvatarController.State.Gush)
				{
					if (avatarController.CurrentState == AvatarController.State.InVehicle)
					{
						Debug.LogError("Why the hell is he in the truck?");
						avatarController.LeaveFromVehicle();
					}

					Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
					Vector3 velocity = packet.ReadVector3();
					Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
					playerNetworkPredictionManager.UpdateAvatarNetworkData(avatarId, timestamp, worldPosition, wishDirection, velocity, buttons, state, false);

					int consumeItemId = packet.ReadInt();
					float consumeTime = packet.ReadFloat();
					if (avatarController.CurrentState != AvatarController.State.Gush && avatarController.consumableInApply != consumeItemId)
						avatarController.ApplyGush(consumeItemId, consumeTime);
				}
				else if (state == AvatarController.State.Stunned ||
					state == AvatarController.State.Parachute)
				{
					if (avatarController.CurrentState == AvatarController.State.InVehicle)
					{
						Debug.LogError("Why the hell is he in the truck?");
						avatarController.LeaveFromVehicle();
					}

					Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
					Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());

					playerNetworkPredictionManager.UpdateAvatarNetworkData(avatarId, timestamp, worldPosition, wishDirection, Vector3.zero, buttons, state, false);
				}
				else if (state == AvatarController.State.Dash
						|| state == AvatarController.State.Roll)
				{
					if (avatarController.CurrentState == AvatarController.State.InVehicle)
					{
						Debug.LogError("Why the hell is he in the truck?");
						avatarController.LeaveFromVehicle();
					}

					Vector3 worldPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
					Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
					int hidden = packet.ReadInt();
					bool isHidden = (hidden >> 16 & 1) == 1;

					playerNetworkPredictionManager.UpdateAvatarNetworkData(avatarId, timestamp, worldPosition, wishDirection, Vector3.zero, buttons, state, isHidden);
				}
				else if (state == AvatarController.State.Finishing)
				{
					ProcessFinishingStatePacket(packet);
				}

				// Remaining ticks of bleed, burn and stun in bits 0 to 7, 8 to 15 and 16 to 23.
				// Each is clamped to 255 by the sender. Each buff keeps its current period and
				// amount; only the duration is replaced.
				int dataRemainders = packet.ReadInt();
				int bleedRemainings = dataRemainders & 255;
				int burnRemainings = dataRemainders >> 8 & 255;
				int stunRemainings = dataRemainders >> 16 & 255;
				avatarController.SetBuffDuration(BuffType.Bleed, bleedRemainings, avatarController.buffs[(int)BuffType.Bleed].period, avatarController.buffs[(int)BuffType.Bleed].amount);
				avatarController.SetBuffDuration(BuffType.Burn, burnRemainings, avatarController.buffs[(int)BuffType.Burn].period, avatarController.buffs[(int)BuffType.Burn].amount);
				avatarController.SetBuffDuration(BuffType.Stun, stunRemainings, avatarController.buffs[(int)BuffType.Stun].period, avatarController.buffs[(int)BuffType.Stun].amount);
			}

			avatarController.Health = health;
			avatarController.Armor = armor;
		}

		/// <summary>
		/// Delivers a hit on a bot to the client that simulates it, the counterpart of the remote
		/// branch of RequestHitBot. Info bit 0 is the buff flag and bits 1 to 15 the damage, so
		/// damage above 32767 would be cut. The piercing value that RequestHitBot writes from bit
		/// 16 up is not read here.
		/// </summary>
		private void OnRemoteBotHit(IIncomingPacket packet)
		{
			if (!IsReady || IsDisconnected)
				return;

			int info = packet.ReadInt();
			int weaponId = packet.ReadInt();

			int damage = info >> 1 & 32767;
			bool buffApplied = (info & 1) != 0;

			int shooterId = packet.ReadInt();
			int victimId = packet.ReadInt();

			AvatarController victim = AvatarManager.GetAvatar(victimId);

			if (victim == null)
				return;

			// Only bots whose peerId equals the local avatar id are damaged here. RequestHitBot
			// uses the same test to choose between hitting directly and sending this packet.
			if (victim.IsBot && victim.peerId == AvatarManager.LocalAvatarId)
			{
				BotManager.HitBot(shooterId, victim, weaponId, damage, buffApplied);
			}
		}

		/// <summary>
		/// Applies the periodic match snapshot for every player: health, armor, vehicle health,
		/// kills, buffs, marks and the bot death log acknowledgement, followed by the full mine
		/// list. Every field is read even when the avatar is missing, so the fields that follow
		/// stay in step.
		/// </summary>
		private void OnClientState(IIncomingPacket packet)
		{
			initMessageRecieved = true;

			int packetCount = packet.ReadInt();

			// Packets whose counter is not above the last applied one are dropped as stale or
			// duplicate. The alive count is stored even before the match is ready, and the counter
			// is advanced only after a full pass.
			if (packetCount <= lastReceivedPacketClient)
				return;

			alivePlayersCount = packet.ReadInt();

			if (!IsReady || IsDisconnected)
				return;

			int clientCount = packet.ReadInt();
			for (int i = 0; i < clientCount; i++)
			{
				int info = packet.ReadInt();
				// Per-client word: peer id in bits 28 to 31, bot death log acknowledgement in bits
				// 12 to 17, kills in bits 6 to 11 and bot count in bits 0 to 5, so each value is
				// at most 63 and peer ids are at most 15.
				int peerId = info >> 28 & 15;
				int botDeathLogAck = info >> 12 & 63;
				int kills = info >> 6 & 63;
				int botCount = info >> 0 & 63;

				// Health word: health in bits 20 to 31, vehicle health in bits 8 to 19 and armor
				// in bits 0 to 7. For example, 0x064 for health, 0x1F4 for vehicle health and 0x32
				// for armor give health 100, vehicle health 500 and armor 50.
				int dataHealth = packet.ReadInt();
				int health = (int)(dataHealth >> 20 & 4095);
				int vehicleHealth = (int)(dataHealth >> 8 & 4095);
				int armor = dataHealth & 0xFF;

				AvatarController avatarController = AvatarManager.GetAvatar(peerId);

				// A remote player appears the first time a snapshot reports them alive. The local
				// avatar is spawned only through SpawnLocalAvatar.
				if (avatarController == null && health > 0 && peerId != LocalClientId)
				{
					avatarController = SpawnAvatar (peerId);
				}

				if(health <= 0)
				{
					// For a dead player, one vector follows. Its y component carries the killer's
					// weapon id and is cleared, and the remaining horizontal part becomes the
					// velocity used by the death reaction in AvatarDeath.
					Vector3 killOffset = packet.ReadVector3();
					int killerWeaponId = (int)killOffset.y;
					killOffset.y = 0;
					if (avatarController != null)
						avatarController.Velocity = killOffset;

					if (peerId == AvatarManager.LocalAvatarId)
						analyticsSender.SetKillerWeaponId(killerWeaponId);
					else if(AvatarManager.LocalAvatarId != -1)
						analyticsSender.SetLastHitWeaponId(peerId, killerWeaponId);
				}
				else
				{
					int poisonPeer = packet.ReadInt();
					avatarController?.UpdateSkillHitData(poisonPeer);

					// Marked avatar ids come four to an int, one byte each starting at the low
					// byte. Five marks take two ints: four from the first and one from the low
					// byte of the second.
					int numMarkedAvatars = packet.ReadInt();
					if(numMarkedAvatars > 0)
					{
						int numInts = (numMarkedAvatars + 3) / 4;
						for(int mc = 0; mc < numInts; mc++)
						{
							int data = packet.ReadInt();
							int markCount = Mathf.Min(4, numMarkedAvatars - mc * 4);
							for(int k = 0; k < markCount; k++)
							{
								if (avatarController != null)
									avatarController.markedAvatars.Add((data >> (k * 8)) & 255);
							}
						}
					}
				}

				int numBuffs = packet.ReadInt();
				bool kneeStateRegenGot = false;
				for (int j = 0; j < numBuffs; j++)
				{
					int buffTypeId = packet.ReadInt();
					// Buff word: type in the high 16 bits, cast to a byte, and ticks left in the
					// low 16 bits. Two floats follow only when ticks are above zero and are read
					// even for unknown buff types. A zero count switches an existing buff off.
					BuffType buffType = (BuffType)(byte)(buffTypeId >> 16 & 0xFFFF);
					int timeLeft = buffTypeId & 0xFFFF;
					bool isKnownBuff = Enum.IsDefined(typeof(BuffType), buffType);

					bool isFinishing = timeLeft > 0;

					if (timeLeft > 0)
					{	
						float value = packet.ReadFloat();
						float cooldown = packet.ReadFloat();
						if (avatarController != null && isKnownBuff)
						{
							bool wasActive = avatarController.buffs[(byte)buffType] != null && avatarController.buffs[(byte)buffType].isActive;
							if(!wasActive)
								analyticsSender.SendBuffReceived(buffType);
							avatarController.SetBuffDuration(buffType, timeLeft, value, cooldown);
						}
					}
					else if (avatarController != null && isKnownBuff && avatarController.buffs[(byte)buffType] != null)
					{
						avatarController.buffs[(byte)buffType].isActive = false;
					}

					if (isFinishing && buffType == BuffType.KneeStateRegen)
					{
						kneeStateRegenGot = true;
					}
				}

				// The player list keeps kills from the snapshot. Deaths and lives are only 0 or 1,
				// taken from whether health is positive.
				PlayerInfo mp = gameNetwork.MatchPlayers.FirstOrDefault(p => p.peerId == peerId);
				if(mp != null)
				{
					mp.kills = kills;
					mp.deaths = health > 0 ? 0 : 1;
					mp.lives = health > 0 ? 1 : 0;
				}

				if (vehicleHealth > 0 && avatarController != null)
				{
					Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(avatarController.VehicleId);
					if (vehicle != null)
						vehicle.health = vehicleHealth;
				}

				// Only the local peer's entry sets the bot count and the acknowledgement that
				// SendBotDeathLog resends from.
				if (peerId == gameNetwork.LocalPlayer)
				{
					BotManager.BotCount = botCount;
					lastAcknowledgedBotDeathLog = botDeathLogAck;
				}

				if (avatarController != null)
				{
					// Health is compared only after the avatar's health has been initialised, or
					// when the snapshot reports death. For the local avatar, a KneeStateRegen buff
					// puts it on its knees; otherwise damage taken or healed is recorded and the
					// avatar stands up.
					if (avatarController.HealthInited || health <= 0)
					{
						if (avatarController.isLocalAvatar)
						{
							if (kneeStateRegenGot)
							{
								if(avatarController.CurrentState != AvatarController.State.Finishing)
									avatarController.SetKneeState();
							}
							else
							{	
								if (avatarController.Health > health)
									analyticsSender.AddTakenDamage(avatarController.Health - health);
								else if (avatarController.Health < health)
								{
									analyticsSender.AddRestoredDamage(health - avatarController.Health);
									gameEventManager.HealedSelf(health - avatarController.Health);
									avatarController.Health = health;
								}

								avatarController.RiseFromKnees();
							}
						}

						// AvatarDeath runs on the change from alive to dead, before the new health
						// is stored. The check still sees the old positive value, so a player who
						// is already dead is not killed twice.
						if (avatarController.Health > 0 && health <= 0)
						{
							AvatarDeath(avatarController);
						}
					}

					avatarController.Health = health;
					avatarController.Armor = armor;
				}
			}

			lastReceivedPacketClient = packetCount;

			// Every known mine is first set to 0 health, and the mines listed by the server then
			// get their health back. A mine missing from the list ends at 0.
			int serverMineCount = packet.ReadInt();
			for (int k = 0; k < mineManager.mines.Count; k++)
			{
				mineManager.mines[k].health = 0;
			}
			for (int k = 0; k < serverMineCount; k++)
			{
				int mineId = packet.ReadInt();
				int mineHealth = packet.ReadInt();
				for (int i = 0; i < mineManager.mines.Count; i++)
				{
					var mine = mineManager.mines[i];
					if (mine.id == mineId)
					{
						mine.health = mineHealth;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Keeps remote loot in step, the counterpart of RequestItemDrop and RequestItemPickup. A
		/// nonzero mode spawns the item, with bit 0 asking for a thrown arc. Mode 0 removes it. In
		/// the data word the instance id is the high 16 bits and the item id the low 16.
		/// </summary>
		private void OnLootState(IIncomingPacket packet)
		{
			if (packet.Sender == LocalClientId)
				return;

			int mode = packet.ReadInt();

			if (mode != 0)
			{
				int data = packet.ReadInt();
				Vector3 position = packet.ReadVector3();
				int instanceId = data >> 16 & 0xFFFF;
				LootManager.SetItem(instanceId, data & 0xFFFF, position);

				if ((mode & 1) != 0)
				{
					LootManager.ApplyParabolicTrajectory(instanceId);
				}
			}
			else
			{
				int data = packet.ReadInt();
				LootManager.RemoveLootInstance(data >> 16 & 0xFFFF);
			}
		}

		/// <summary>
		/// Processes the kill feed. It is ignored until the first Init or ClientState has arrived.
		/// Each entry yields victim, killer and a knock count; the method handles vehicle
		/// destruction, kill rewards, bot removal, the kill message and the local player's loss or
		/// win screen, which is shown only once.
		/// </summary>
		private void OnDeathLog(IIncomingPacket packet)
		{
			if (!initMessageRecieved)
				return;

			int knockCount = packet.ReadInt();
			int deathLogCount = packet.ReadInt();

			// Number of entries beyond the stored position. For example, with 5 entries and a
			// stored position of 3 it is 2, and entries 0 to 2 are skipped below.
			int deltaInProcess = deathLogCount - lastReceivedPacketDeathLog;

			for (int i = 0; i < deathLogCount; i++)
			{
				int data = packet.ReadInt();
				// Victim id is bits 20 to 29 minus 10, killer id is bits 8 to 17 minus 10, and
				// knocks are the low byte. A field value of 13 means peer 3; field values 0 to 9
				// give the negative ids treated below as a DamageSource.
				int victimPeerId = ((data >> 20) & 0x3FF) - 10;
				int killerPeerId = ((data >> 8) & 0x3FF) - 10;
				int knocks = data & 0xFF;

				// Entries already handled are read and then skipped so that the following entries
				// are read from the right place.
				if (i < lastReceivedPacketDeathLog)
				{
					continue;
				}

				// Victim ids from 101 to 199 refer to vehicles. For example, 103 destroys vehicle
				// 3, and nothing else is done for that entry.
				if (victimPeerId > 100 && victimPeerId < 200) //if vehicle id > 100
				{
					VehicleManager.DestroyVehicle(victimPeerId - 100);
					continue;
				}

				// Despite its name, this flag is true when the local client is the killer. It
				// grants the local buffs of every passive skill whose condition is Kill.
				bool localPlayerDeath = killerPeerId == LocalClientId;

				if (localPlayerDeath && AvatarManager.LocalAvatar != null)
				{
					for (int j = 0; j < AvatarManager.LocalAvatar.passiveSkills.Count; j++)
					{
						PassiveSkill passiveSkill = Settings.Instance.itemSettings.Items[AvatarManager.LocalAvatar.passiveSkills[j]].data as PassiveSkill;
						if (passiveSkill != null && passiveSkill.condition == PassiveSkill.Condition.Kill && (byte)passiveSkill.localBuffType != 0)
							AvatarManager.LocalAvatar.AddLocalBuff(passiveSkill.localBuffType);
					}
				}

				PlayerInfo victim = gameNetwork.MatchPlayers.FirstOrDefault(p => p.peerId == victimPeerId);
				string victimName = victim != null ? victim.name : "Unknown";

				PlayerInfo killer = gameNetwork.MatchPlayers.FirstOrDefault(p => p.peerId == killerPeerId);
				string killerName = killer != null ? killer.name : "Unknown";

				// Ids at or above the bot offset are bots. Their names come from BotManager, and a
				// killed bot is recorded and removed here.
				bool victimIsBot = victimPeerId >= BotManager.BotAvatarIdOffset;
				bool killerIsBot = killerPeerId >= BotManager.BotAvatarIdOffset;
				if (victimIsBot)
				{
					victimName = BotManager.GetBotName(victimPeerId);
					BotManager.BotDeath(killerPeerId, victimPeerId, true, 20);
					BotManager.RemoveBot(victimPeerId);
				}

				if (localPlayerDeath && victimPeerId != LocalClientId)
					analyticsSender.AddKill(victimPeerId, victimIsBot);

				if (killerIsBot)
				{
					killerName = BotManager.GetBotName(killerPeerId);
				}

				if ((killerPeerId == LocalClientId) && (victimPeerId != killerPeerId) )
				{
					HUD.ShowKillMessage(victimName);
					gameEventManager.KillEnemy(victimPeerId);
				}

				// True only for the last entry of a packet that brought more than one new entry,
				// when that entry has at most one knock. Such an entry does not trigger the local
				// loss screen; the win check below can still run for it.
				bool localPlayerDeathOnKnee = deltaInProcess > 1 && knocks <= 1 && i == deathLogCount - 1;

				if (victimPeerId == gameNetwork.LocalPlayer && !localGameOver && !localPlayerDeathOnKnee)
				{
					var matchResult = AnalyticsSender.MatchFinishReason.DeathByPlayer;

					// A negative killer id is a damage source, not a player. It picks the loss
					// message and, for airdrop, height, vehicle and zone deaths, a more specific
					// finish reason.
					if (killerPeerId < 0)
					{
						DamageSource damageType = (DamageSource)killerPeerId;
						CameraController.DeathCamMode = true;
						HUD.matchFinishedScreen.ShowLoseMessage(damageType, knocks + 1);
						localGameOver = true;

						switch (damageType)
						{
							case DamageSource.Airdrop:
								matchResult = AnalyticsSender.MatchFinishReason.DeathByAirdrop;
								break;
							case DamageSource.Height:
								matchResult = AnalyticsSender.MatchFinishReason.FellFromHeight;
								break;
							case DamageSource.Vehicle:
								matchResult = AnalyticsSender.MatchFinishReason.DeathByVehicle;
								break;
							case DamageSource.VehicleExplosion:
								matchResult = AnalyticsSender.MatchFinishReason.DeathByVehicle;
								break;
							case DamageSource.Zone:
								matchResult = AnalyticsSender.MatchFinishReason.DeathByZone;
								break;
						}


					}
					else if (killerPeerId == victimPeerId)
					{
						CameraController.DeathCamMode = true;
						HUD.matchFinishedScreen.ShowSuicideMessage(knocks + 1);
						localGameOver = true;
						matchResult = AnalyticsSender.MatchFinishReason.DeathBySuicide;
					}
					else
					{
						CameraController.DeathCamMode = true;
						HUD.matchFinishedScreen.ShowLoseMessage(killerName, knocks + 1);
						localGameOver = true;

						if (killerIsBot)
							matchResult = AnalyticsSender.MatchFinishReason.DeathByBot;

					}

					GameAudioManager.PlayLose();

					// The reported place is knocks plus 1, so an entry with 4 knocks finishes the
					// local player in 5th.
					analyticsSender.SetMatchFinished(knocks + 1, matchResult);
				}
				
				// When the last entry of the packet has at most one knock and the local game is
				// not over yet, this client has won. The win screen is shown and the match is
				// recorded as a first place.
				if (i == deathLogCount - 1 && knocks <= 1 && !localGameOver)
				{
					HUD.matchFinishedScreen.ShowWinMessage();
					localGameOver = true;

					GameAudioManager.PlayWin();

					analyticsSender.SetMatchFinished(1, AnalyticsSender.MatchFinishReason.Top1);
				} 
			}

			lastReceivedPacketDeathLog = knockCount;
		}

		/// <summary>
		/// Adds a remote projectile unless one with the same id already exists. Repeated
		/// SecurePacket sends of the same grenade are ignored this way.
		/// </summary>
		private void OnProjectile(IIncomingPacket packet)
		{
			int projectileId = packet.ReadInt();

			if (grenadeManager.projectiles.Exists( p => p.id == projectileId ))
				return;

			float timestamp = packet.ReadFloat();
			// The first vector is the start position with the flight distance in w. The second
			// holds the direction's x and z followed by the trajectory values a and b, as packed
			// in SendConsumables; direction y is always 0.
			Vector4 startPosData = packet.ReadVector4();
			Vector4 endPosData = packet.ReadVector4();
			grenadeManager.AddProjectile(projectileId, timestamp, new Trajectories.BulletTrajectory { startPosition = new Vector3(startPosData.x, startPosData.y, startPosData.z), direction = new Vector3(endPosData.x, 0, endPosData.y), distance = startPosData.w, a = endPosData.z, b = endPosData.w });
		}

		private void OnProjectileInterruption(IIncomingPacket packet)
		{
			int projectileId = packet.ReadInt();
			Vector3 position = packet.ReadVector3();

			grenadeManager.DestroyProjectile(projectileId, position);
		}

		private void OnMine(IIncomingPacket packet)
		{
			int mineId = packet.ReadInt();
			float startTime = packet.ReadFloat();
			Vector3 localPosition = packet.ReadVector3();

			mineManager.AddMine(mineId, startTime, localPosition);
		}

		/// <summary>
		/// Marks the mine as warning and keeps the earlier of its current and reported explosion
		/// times. Several reports for one mine therefore settle on the earliest time.
		/// </summary>
		private void OnMineExplosion(IIncomingPacket packet)
		{
			int mineId = packet.ReadInt();
			float explosionTime = packet.ReadFloat();

			for (int i = 0; i < mineManager.mines.Count; i++)
			{
				MineManager.Mine mine = mineManager.mines[i];
				if (mine.id == mineId)
				{
					mine.state = MineManager.MineState.Warning;

					if (mine.explosionTime > explosionTime)
					{
						mine.explosionTime = explosionTime;
					}
					return;
				}
			}
		}

		/// <summary>
		/// Only the first Init reply is used, and it makes the manager ready. Later replies, which
		/// can arrive because SendInitRequest repeats every second, are ignored.
		/// </summary>
		private void OnInit(IIncomingPacket packet)
		{
			if (!IsReady)
			{
				initMessageRecieved = true;
				IsReady = true;

				List<Vector2> zoneCenterList = new List<Vector2>();
				{
					int count = packet.ReadInt ();
					for (int i = 0; i < count; i++) {
						Vector2 pt = packet.ReadVector2 ();
						zoneCenterList.Add (pt);
					}
				}

				List<int> wallsToDisable = new List<int>();
				{
					int count = packet.ReadInt();
					for (int i = 0; i < count; i++)
					{
						int wallId = packet.ReadInt();
						wallsToDisable.Add(wallId);
					}
				}


				// Vehicles are spawned and the zone is set up only once the server has answered
				// Init. SpawnVehicles needs the vehicle sync manager that the loading step
				// created.
				SpawnVehicles();

				ZoneInfoProcessor.SetupZone(zoneCenterList);
			}
		}

		/// <summary>
		/// Handles the reply to SendSyncRequest. The first float is used as the local time the
		/// request was sent, and the long is server time in milliseconds. The reply also stores the
		/// passive ability count that ProcessMatchResult checks.
		/// </summary>
		private void OnSync(IIncomingPacket packet)
		{
			float syncTime = packet.ReadFloat();
			long serverTime = packet.ReadLong();
			PassiveAbilitiesReceived = packet.ReadInt();
			int connectedPeersCount = packet.ReadInt();
			
			// Half of the round trip is taken as one-way latency, and server time is moved forward
			// by it. For a request sent at local time 10.0 and answered at 10.2, latency is 0.1. A
			// server time of 5000 ms gives 5.1, so the offset is 5.1 minus 10.2, which is -5.1.
			float latency = (Time.timeSinceLevelLoad + Time.unscaledDeltaTime - syncTime) * 0.5f;
			float serverTimeValue =  (float)serverTime / 1000 + latency; 
			this.serverTimeOffset = serverTimeValue - (Time.timeSinceLevelLoad + Time.unscaledDeltaTime);
			this.serverTime = serverTimeValue;

			latencyBuffer[latencyBufferCounter & LatencyBufferMask] = latency;
			latencyBufferCounter++;

			syncReceived++;
			// lastSyncReceived moves only while the server reports at least one connected peer.
			// ProcessMatchResult reports the time since it when the player is kicked.
			if (connectedPeersCount > 0)
				lastSyncReceived = syncTime;
		}

		/// <summary>
		/// Creates and prepares an avatar using the player's skill sets and specialization. The
		/// specialization string ends in a single-digit, 1-based level: "abc3" selects spec "abc"
		/// at level index 2.
		/// </summary>
		private AvatarController AvatarRespawn(int avatarId, int peerId, CharacterType characterType)
		{
			PlayerInfo playerInfo = gameNetwork.MatchPlayers.FirstOrDefault(mp => mp.peerId == peerId);
			SpecializationLevelStats specStats = null;

			if (playerInfo != null)
			{
				var spec = playerInfo.specialization.Substring(0, playerInfo.specialization.Length - 1);
				var level = int.Parse(playerInfo.specialization.Substring(playerInfo.specialization.Length - 1)) - 1;

				specStats = characterUpgradeInfo.specializationDescriptionDict[spec].specLevelStats[level];

				if (peerId == gameNetwork.LocalPlayer)
				{
					// The local sprint button is shown only when some active skill's name starts
					// with "Sprint".
					bool sprintButtonVisible = playerInfo.activeSkillSet.GetSkills().Count(s => s.Name.StartsWith("Sprint")) > 0;

					HUD.sprintButton.gameObject.SetActive(sprintButtonVisible);
				}
			}

			AvatarController avatarController = AvatarManager.AddAvatar(avatarId, peerId, characterType,
				playerInfo.activeSkillSet, playerInfo.passiveSkillSet, specStats);
			avatarController.OnSpawn();
			avatarController.CalculateAttributes();
			avatarController.ResetWeapon();

			return avatarController;
		}

		/// <summary>
		/// Plays the death of an avatar, taking it out of any vehicle first. For the local avatar
		/// it also drops a chest with both weapons just in front of the body and clears the local
		/// avatar reference.
		/// </summary>
		private void AvatarDeath(AvatarController victimPlayer)
		{
			if (victimPlayer == null)
				return;

			if (victimPlayer.CurrentState == AvatarController.State.InVehicle)
				victimPlayer.LeaveFromVehicle();

			victimPlayer.OnDeath(victimPlayer.Velocity);


			if (victimPlayer == AvatarManager.LocalAvatar)
			{
				PlayerInfo playerInfo = GetClient(victimPlayer.peerId);
				RequestChestDrop(playerInfo.placeOfDeathItemIndex, victimPlayer.character.transform.position + victimPlayer.character.transform.forward, victimPlayer.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon), victimPlayer.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon));
				AvatarManager.SetLocalAvatar(null);
			}
		}

		private void OnAirdropOpen(IIncomingPacket packet)
		{
			int data = packet.ReadInt();
			AirdropManager.OpenAirdrop(data);
		}

		private void OnChestOpen(IIncomingPacket packet)
		{
			int data = packet.ReadInt();
			ChestManager.OpenChest(data);
		}

		private void OnChestDrop(IIncomingPacket packet)
		{
			int data = packet.ReadInt();
			// Chest id is bits 8 to 23 and the chest data index bits 0 to 7. The weapons are
			// stored plus 1 in two 16-bit halves, so an empty slot, -1, travels as 0. This mirrors
			// RequestChestDrop.
			int chestId = data >> 8 & 0xFFFF;
			int chestDataIndex = data & 0xFF;

			Vector3 dropPoint = packet.ReadVector3();

			int weapons = packet.ReadInt();
			int primaryWeapon = (weapons >> 16 & 0xFFFF) - 1;
			int secondaryWeapon = (weapons & 0xFFFF) - 1;

			ChestManager.AddChest(chestDataIndex, dropPoint, primaryWeapon, secondaryWeapon, chestId);
		}

		private void OnAnomalyGather(IIncomingPacket packet)
		{
			int id = packet.ReadInt();

			anomalyManager.GatherAnomaly(id);
		}

		/// <summary>
		/// Sends a hit to the network depending on who caused it. Hits by the local avatar are sent
		/// and counted. Node damage is forwarded unchanged. Hits by a bot are sent only when this
		/// client simulates that bot, and use the bot's piercing or a scaled damage value.
		/// </summary>
		private void SendPlayerHit(int shooterId, int victimInstance, int weaponId, int damage, bool buffApplied)
		{
			if (shooterId == AvatarManager.LocalAvatarId)
			{
				analyticsSender.AddInflictedDamage(damage);

				PacketTemplates.SendHitPacket(gameNetwork, shooterId, victimInstance, weaponId, damage, buffApplied);

				ItemModifier itemModifier;
				// If the weapon has a modifier with a buff, a second hit with the modifier item
				// and zero damage is sent so that the buff applies.
				if (AvatarManager.LocalAvatar.GetItemModifier(weaponId, out itemModifier))
				{
					if (itemModifier.buff != BuffType.None)
					{
						PacketTemplates.SendHitPacket(gameNetwork, shooterId, victimInstance, itemModifier.item, 0, true);
					}
				}

				// Self-hits do not count for quests. Other hits report the damage predicted after
				// armor.
				if (shooterId != victimInstance)
				{
					int fakeConvertedValue;
					int damageDone = PredictDamageWithArmor(weaponId, damage, victimInstance, out fakeConvertedValue);

					QuestProgressManager.ProcessDamageCausedFake(weaponId, damageDone);
				}
			}
			else if (shooterId == NodeDamageSource)
			{
				PacketTemplates.SendHitPacket(gameNetwork, shooterId, victimInstance, weaponId, damage, buffApplied);
			}
			else if (shooterId >= BotManager.BotAvatarIdOffset)
			{
				//hit by bot
				int bleedPercent = 50;

				BotManager.BotController bot = BotManager.bots.Find(b => b.avatarController.id == shooterId);
				if (bot != null)
				{
					// The bot's ArmorPiercing attribute, clamped to 0 through 100, is sent as its
					// bleed percent for primary-weapon hits. The default of 50 is never sent,
					// because nothing is sent when the bot is not found.
					bleedPercent = (int)bot.avatarController.attributes.GetCalculatedValue(AttributeType.ArmorPiercing);
					bleedPercent = Mathf.Clamp(bleedPercent, 0, 100);

					if (bot.avatarController.peerId == AvatarManager.LocalAvatarId)
					{
						// Knee damage from a finishing move goes out with a piercing value of 1
						// and the sentinel as the weapon.
						if (weaponId == KneeDamagePoint)
						{
							PacketTemplates.SendBotHitPacket(gameNetwork, victimInstance, shooterId,
								damage, 1, weaponId);
						}
						else
						{
							if (Settings.Instance.itemSettings.Items[weaponId].data.slot == SlotType.PrimaryWeapon)
							{
								PacketTemplates.SendBotHitPacket(gameNetwork, victimInstance, shooterId,
								damage, bleedPercent,
								bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon), buffApplied);

							}
							else
							{
								// Non-primary bot damage shrinks while many players are alive: the
								// multiplier runs from 1 with nobody alive down to 0.2 with
								// everyone alive. For example, 50 alive out of 100 gives t of 0.5
								// and a multiplier of 0.6, so 100 damage becomes 60.
								float t = (float) alivePlayersCount / Settings.Instance.totalPlayerCount;
								
								float damageMultiplier = Mathf.Lerp (1f, 0.2f, t);
								float damageModified = damageMultiplier * damage;

								PacketTemplates.SendBotHitPacket(gameNetwork, victimInstance, shooterId,
									(int)(damageModified), 0, weaponId, buffApplied);

							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only sent while a local avatar exists. Vehicle id and damage share one int, id above bit
		/// 16 and damage below, so damage must stay under 65536.
		/// </summary>
		private void SendVehicleHit(int shooterId, int vehicleId, int damage, Vector3 vehiclePosition)
		{
			if (AvatarManager.LocalAvatar != null)
			{
				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.VehicleHit, PacketDeliveryIntent.UnreliableSequenced, false);
				packet.WriteInt(shooterId);
				packet.WriteInt(vehicleId << 16 | damage);
				PacketTemplates.WriteWorldPosition(packet, vehiclePosition, MapOffset);
				packet.Send();
			}
		}

		/// <summary>
		/// Only the local driver of the vehicle reports its collisions, so one collision is not
		/// reported by every passenger.
		/// </summary>
		private void SendVehicleCollision(int vehicleId, float magnitude)
		{
			Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(vehicleId);
			if (AvatarManager.LocalAvatar != null && vehicle != null && vehicle.DriverId == AvatarManager.LocalAvatar.id)
			{
				PacketTemplates.SendVehicleCollisionPacket(gameNetwork, vehicleId, magnitude);
			}
		}

		/// <summary>
		/// Maps the yaw of a direction from 0 to 360 degrees onto 0 to 65535. A direction at 90
		/// degrees gives 16383; decoding that gives about 89.99 degrees, so about 0.0055 degrees
		/// are lost.
		/// </summary>
		private int Get16BitAngle(Vector3 direction)
		{
			return (int)(Mathf.Repeat(Quaternion.LookRotation(direction, Vector3.up).eulerAngles.y, 360) / 360 * 65535);
		}

		private Vector3 GetDirectionFrom16BitAngle(int angle)
		{
			return Quaternion.Euler(0, angle / 65535.0f * 360, 0) * Vector3.forward;
		}

		/// <summary>
		/// Stores the spawn pose and spawns the local avatar. The yaw is turned into (rot minus 90)
		/// times -1, so 0 becomes 90, 90 becomes 0 and 180 becomes -90.
		/// </summary>
		internal void SpawnLocalAvatar(Vector3 pos, float rot)
		{
			localAvatarSpawnPos = pos;
			localAvatarSpawnRot = (rot - 90)* -1;
			SpawnAvatar (gameNetwork.LocalPlayer);
		}

		private float nextSecurePacketTime = 0;
		private float nextInitTime = 0;
		private float nextClockTime = 0;
		private float nextPacketTime = 0;
		private float nextSlowPacketTime = 0;

		internal override void Update()
		{
			// The game counts as busy when no packet of any kind has arrived for more than two
			// seconds.
			IsBusy = Mathf.Abs(Time.unscaledTime - lastSyncPacketReceiveTime) > 2.0f;

			// send init request
			if (!IsReady && Time.unscaledTime >= nextInitTime && LocalClient != null)
			{
				// Init is requested once a second until the first Init reply makes the manager
				// ready, and only once the local player is in the match list.
				SendInitRequest();
				nextInitTime = Time.unscaledTime + 1.0f;
			}

			// Nothing below runs before Init or while the connection is down. This includes the
			// retransmit queue, the managers and base.Update.
			if (!IsReady || gameNetwork.GameNetworkStatus != GameNetworkStatus.Connected || IsDisconnected)
				return;

			if (Time.unscaledTime >= nextClockTime)
			{
				SendSyncRequest();
				nextClockTime = Time.unscaledTime + 0.5f;
			}

			// special periodic packet
			if (Time.unscaledTime >= nextSecurePacketTime)
			{
				// Resends the queued packets. Each entry is decremented before the test, so an
				// entry with sendCount 2 is resent once and then sent a last time and removed on
				// the next flush. The index advances only when the entry stays in the list.
				int i = 0;
				while (i < securePackets.Count)
				{
					SecurePacket sp = securePackets[i];

					if (--sp.sendCount > 0)
					{
						sp.packet.SendWithoutDispose();
						i++;
					} else
					{
						sp.packet.Send();
						securePackets.RemoveAt(i);
					}
				}

				nextSecurePacketTime = Time.unscaledTime + 0.15f;
			}

			// The prediction and vehicle sync managers update before base.Update, so the world
			// logic sees positions taken from the latest packets.
			landingScreen.Update();
			playerNetworkPredictionManager.Update();
			vehicleNetworkSyncManager.Update();

			base.Update();

			// Avatar state goes out every 0.05 s, about 20 times a second. The packet is created
			// and sent even without a live local avatar; in that case its info word is 0, and
			// OnAvatarState drops it.
			if (Time.unscaledTime >= nextPacketTime)
			{
				AvatarController localAvatar = AvatarManager.LocalAvatar;
				bool hasLocalPlayer = localAvatar != null && (byte)localAvatar.CurrentState != 0;

				int info = 0;

				if (hasLocalPlayer)
				{
					// The fire button, bit 0, is cleared while the weapon is not ready, so remote
					// copies do not fire during switch animations.
					Buttons buttons = localAvatar.Buttons;

					if (localAvatar.CurWeaponState != AvatarController.WeaponState.Ready)
						buttons &= (Buttons)~1;//deactivate fire until animation not ready

					// Info layout: state in bits 0 to 3, buttons from bit 4, protection scaled to
					// 0 to 255 from bit 7, the has-player flag at bit 15, sprint at bit 16 and
					// character type from bit 24. OnAvatarState reads back the state, three button
					// bits, bit 15 and bit 16.
					info |= (byte)localAvatar.CurrentState;
					info |= ((int)buttons) << 4;
					info |= Mathf.RoundToInt(localAvatar.Protection * 255f) << 7;
					info |= (hasLocalPlayer ? 1 : 0) << 15;
					info |= (localAvatar.IsSprint ? 1 : 0) << 16;
					info |= (int)localAvatar.CharacterType << 24;
				}

				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.AvatarState, PacketDeliveryIntent.UnreliableSequenced, true);
				packet.WriteFloat(GameTime);
				packet.WriteInt(info);

				if (hasLocalPlayer)
				{
					// Each passive skill id plus 1 takes one byte, so up to four fit and an empty
					// byte means no skill. Skills 2 and 5 give 3 plus 6 shifted by 8, which is
					// 1539.
					int passives = 0;
					int skillCount = localAvatar.passiveSkills.Count;
					for (int i = 0, to = skillCount; i < to; i++)
					{
						int add = (localAvatar.passiveSkills[i] + 1) << (i * 8);
						passives |= add;
					}
					packet.WriteInt(passives);

					packet.WriteInt(localAvatar.Equipment.itemHash);

					// The tail written for each state must match the branch of the same state in
					// OnAvatarState field for field, or remote clients would read the wrong
					// fields.
					if (localAvatar.CurrentState == AvatarController.State.Foot
						|| localAvatar.CurrentState == AvatarController.State.Knee)
					{
						PacketTemplates.WriteWorldPosition(packet, localAvatar.character.transform.position, MapOffset);
						packet.WriteVector3(localAvatar.NetworkVelocity);
						packet.WriteInt(Get16BitAngle(localAvatar.WishDirection));

						int hidden = localAvatar.attackConumablesUsed;
						if (localAvatar.Hidden)
							hidden |= 1 << 16;
						hidden |= ((byte)localAvatar.CurWeaponState) << 17;
						packet.WriteInt(hidden);
					}
					else if (localAvatar.CurrentState == AvatarController.State.InVehicle)
					{
						// The vehicle id goes in bits 0 to 7 and the seat in the bits above. Only
						// the driver, seat 1, adds the vehicle pose and controls.
						int data = 0;
						data |= localAvatar.VehicleId;
						data |= localAvatar.VehicleSeatId << 8;
						packet.WriteInt(data);

						//1th seat is driver
						if (localAvatar.VehicleSeatId == 1)
						{
							Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(localAvatar.VehicleId);
							PacketTemplates.WriteWorldPosition(packet, vehicle.gameObject.transform.position, MapOffset);
							packet.WriteVector3(vehicle.rigidBody.rotation.eulerAngles);
							packet.WriteVector3(vehicle.rigidBody.velocity);
							packet.WriteInt(vehicle.controls.SaveToInt());
						}
					}
					else if (localAvatar.CurrentState == AvatarController.State.UsingConsumable)
					{
						PacketTemplates.WriteWorldPosition(packet, localAvatar.character.transform.position, MapOffset);
						packet.WriteVector3(localAvatar.Velocity);
						packet.WriteInt(Get16BitAngle(localAvatar.WishDirection));

						int hidden = localAvatar.attackConumablesUsed;
						if (localAvatar.Hidden)
							hidden |= 1 << 16;
						packet.WriteInt(hidden);
						packet.WriteInt(localAvatar.chosenConsumable);
						packet.WriteFloat(localAvatar.consumableUseEndTime);
						packet.WriteInt(localAvatar.consumableUsageIndex);
					}
					else if (localAvatar.CurrentState == AvatarController.State.Gush)
					{
						PacketTemplates.WriteWorldPosition(packet, localAvatar.character.transform.position, MapOffset);
						packet.WriteVector3(localAvatar.Velocity);
						packet.WriteInt(Get16BitAngle(localAvatar.WishDirection));
						packet.WriteInt(localAvatar.consumableInApply);
						packet.WriteFloat(localAvatar.consumableApplyEndTime);
					}
					else if (localAvatar.CurrentState == AvatarController.State.Stunned)
					{
						PacketTemplates.WriteWorldPosition(packet, localAvatar.character.transform.position, MapOffset);
						
						packet.WriteInt(Get16BitAngle(localAvatar.WishDirection));
					}
					else if (localAvatar.CurrentState == AvatarController.State.Parachute)
					{
						PacketTemplates.WriteWorldPosition(packet, localAvatar.character.transform.position, MapOffset);
						packet.WriteVector3(localAvatar.Velocity);
						packet.WriteInt(Get16BitAngle(localAvatar.WishDirection));
					}
					else if (localAvatar.CurrentState == AvatarController.State.Dash
							|| localAvatar.CurrentState == AvatarController.State.Roll)
					{
						PacketTemplates.WriteWorldPosition(packet, localAvatar.DashEndPosition, MapOffset);
						packet.WriteInt(Get16BitAngle(localAvatar.WishDirection));
					}
					else if (localAvatar.CurrentState == AvatarController.State.Finishing)
					{
						WriteFinishingState(packet, localAvatar);
					}

					// Pending consumables, grenades, mines and bot state go out in their own
					// packets in the same 0.05 s tick, and only while a local avatar is alive.
					SendConsumables();
					SendBotsState();
				}

				// The bot death log is repeated on every tick until ClientState acknowledges it.
				SendBotDeathLog();

				packet.Send();

				nextPacketTime = Time.unscaledTime + 0.05f;
			}

			if(Time.unscaledTime >= nextSlowPacketTime)
			{
				SendGameEvents();

				nextSlowPacketTime = Time.unscaledTime + 1.0f;
			}

			AvatarController avatar = AvatarManager.LocalAvatar;
			if (avatar != null)
				analyticsSender.distanceTraveled = avatar.DistanceTraveled;
			analyticsSender.Update();
		}

		/// <summary>
		/// Sends one BotState packet per locally simulated bot, addressed only to the peers in that
		/// bot's nearAvatars. Bots with nobody near send nothing. The layout mirrors OnBotState and
		/// the info word is packed the same way as it is decoded there.
		/// </summary>
		private void SendBotsState()
		{
			if (!IsReady || IsDisconnected)
				return;

			if (AvatarManager.LocalAvatar == null || (byte)AvatarManager.LocalAvatar.CurrentState == 0)
				return;

			for (int i = 0; i < BotManager.bots.Count; i++)
			{
				BotManager.BotController bc = BotManager.bots[i];

				if (bc.nearAvatars.Count == 0)
					continue;

				AvatarController avatar = bc.avatarController;

				bool hasPlayer = avatar != null && (byte)avatar.CurrentState != 0 && avatar.Health > 0;

				int info = 0;

				if (hasPlayer)
				{
					// Buttons are sent only while the weapon is ready, and otherwise as 0.
					bool buttonsEnable = avatar.Buttons != 0;

					buttonsEnable &= avatar.CurWeaponState == AvatarController.WeaponState.Ready;

					info |= avatar.Health << 20;
					info |= avatar.Armor << 12;
					info |= ((byte)avatar.CurrentState) << 8;
					info |= (buttonsEnable ? (int)avatar.Buttons : 0) << 4;
					info |= ((int)avatar.CharacterType);
				}

				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.BotState, PacketDeliveryIntent.UnreliableSequenced, bc.nearAvatars.ToArray());
				packet.WriteFloat(GameTime);
				packet.WriteInt(info);

				packet.WriteInt(avatar.id);

				if (hasPlayer)
				{
					packet.WriteInt(avatar.Equipment.itemHash);

					if (avatar.CurrentState == AvatarController.State.Foot
						|| avatar.CurrentState == AvatarController.State.Knee)
					{
						PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
						packet.WriteVector3(avatar.Velocity);
						packet.WriteInt(Get16BitAngle(avatar.WishDirection));

						int hidden = avatar.attackConumablesUsed;
						if (avatar.Hidden)
							hidden |= 1 << 16;
						hidden |= ((byte)avatar.CurWeaponState) << 17;
						packet.WriteInt(hidden);
					}
					else if (avatar.CurrentState == AvatarController.State.InVehicle)
					{
						Debug.LogError("Why the hell is he in the truck?");
					}
					else if (avatar.CurrentState == AvatarController.State.UsingConsumable)
					{
						PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
						packet.WriteVector3(avatar.Velocity);
						packet.WriteInt(Get16BitAngle(avatar.WishDirection));

						int hidden = avatar.attackConumablesUsed;
						if (avatar.Hidden)
							hidden |= 1 << 16;
						packet.WriteInt(hidden);
						packet.WriteInt(avatar.chosenConsumable);
						packet.WriteFloat(avatar.consumableUseEndTime);
						packet.WriteInt(avatar.consumableUsageIndex);
					}
					else if (avatar.CurrentState == AvatarController.State.Gush)
					{
						PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
						packet.WriteVector3(avatar.Velocity);
						packet.WriteInt(Get16BitAngle(avatar.WishDirection));
						packet.WriteInt(avatar.consumableInApply);
						packet.WriteFloat(avatar.consumableApplyEndTime);
					}
					else if (avatar.CurrentState == AvatarController.State.Parachute)
					{
						PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
						packet.WriteInt(Get16BitAngle(avatar.WishDirection));
					}
					else if (avatar.CurrentState == AvatarController.State.Stunned)
					{
						PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
						packet.WriteInt(Get16BitAngle(avatar.WishDirection));
					}
					else if (avatar.CurrentState == AvatarController.State.Dash
							|| avatar.CurrentState == AvatarController.State.Roll)
					{
						PacketTemplates.WriteWorldPosition(packet, avatar.DashEndPosition, MapOffset);
						packet.WriteInt(Get16BitAngle(avatar.WishDirection));
						
						int hidden = avatar.attackConumablesUsed;
						if (avatar.Hidden)
							hidden |= 1 << 16;
						hidden |= ((byte)avatar.CurWeaponState) << 17;
						packet.WriteInt(hidden);
					}
					else if (avatar.CurrentState == AvatarController.State.Finishing)
					{
						WriteFinishingState(packet, avatar);
					}

					// Remaining ticks of bleed, burn and stun go in three bytes, each clamped to
					// 255. An inactive buff sends 0.
					int dataRemainders = 0;
					if (avatar.buffs[(byte)BuffType.Bleed].isActive)
						dataRemainders |= (Mathf.Clamp(avatar.buffs[(byte)BuffType.Bleed].remainingTicks, 0, 255));
					if (avatar.buffs[(byte)BuffType.Burn].isActive)
						dataRemainders |= (Mathf.Clamp(avatar.buffs[(byte)BuffType.Burn].remainingTicks, 0, 255) << 8);
					if (avatar.buffs[(byte)BuffType.Stun].isActive)
						dataRemainders |= (Mathf.Clamp(avatar.buffs[(byte)BuffType.Stun].remainingTicks, 0, 255) << 16);
					packet.WriteInt(dataRemainders);
				}

				packet.Send();
			}
		}

		internal override void LateUpdate()
		{
			// Skips the base late update whenever the network is not connected.
			if (gameNetwork.GameNetworkStatus != GameNetworkStatus.Connected)
			{
				return;
			}
			base.LateUpdate();
		}

		/// <summary>
		/// Sends the local level time, adjusted by the unscaled frame time, in the same form that
		/// OnSync later subtracts from.
		/// </summary>
		private void SendSyncRequest()
		{
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.Sync, PacketDeliveryIntent.Unreliable, false);
			packet.WriteFloat(Time.timeSinceLevelLoad + Time.unscaledDeltaTime);
			packet.Send();

			syncSent++;
		}

		private void SendInitRequest()
		{
			Debug.Log("Send init request");
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.Init, PacketDeliveryIntent.Unreliable, false);
			packet.WriteInt(IsNight ? 1 : 0);
			packet.Send();
		}

		private int consumeIndex = 0;
		/// <summary>
		/// Moves everything pending in the mine and grenade managers onto the network. Each list is
		/// cleared right after it is sent. Mine, explosion and projectile events go through
		/// SendSecurePacket. Damage entries go through SendPlayerHit.
		/// </summary>
		private void SendConsumables()
		{
			for (int i = 0; i < mineManager.pendingMines.Count; i++)
			{
				MineManager.Mine mine = mineManager.pendingMines[i];
				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.Mine, PacketDeliveryIntent.UnreliableSequenced, true);
				packet.WriteInt(mine.id);
				packet.WriteFloat(mine.startTime);
				packet.WriteVector3(mine.transform.localPosition);
				packet.WriteInt(serverPacketNumber++);
				SendSecurePacket(packet);
			}
			mineManager.pendingMines.Clear();

			for (int i = 0; i < mineManager.pendingMineExplosion.Count; i++)
			{
				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.MineExplosion, PacketDeliveryIntent.UnreliableSequenced, true);
				packet.WriteInt(mineManager.pendingMineExplosion[i].mineId);
				packet.WriteFloat(mineManager.pendingMineExplosion[i].explosionTime);

				SendSecurePacket(packet);
			}
			mineManager.pendingMineExplosion.Clear();

			for (int i = 0; i < grenadeManager.pendingProjectiles.Count; i++)
			{
				GrenadeManager.Projectile projectile = grenadeManager.pendingProjectiles[i]; 
				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.Grenade, PacketDeliveryIntent.UnreliableSequenced, true);
				packet.WriteInt(projectile.id);
				packet.WriteFloat(projectile.startTime);
				packet.WriteVector4(new Vector4(projectile.trajectory.startPosition.x, projectile.trajectory.startPosition.y, projectile.trajectory.startPosition.z, projectile.trajectory.distance));
				packet.WriteVector4(new Vector4(projectile.trajectory.direction.x, projectile.trajectory.direction.z, projectile.trajectory.a, projectile.trajectory.b));

				SendSecurePacket(packet);
			}
			grenadeManager.pendingProjectiles.Clear();

			for (int i = 0; i < grenadeManager.pendingInterruption.Count; i++)
			{
				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.GrenadeInterruption, PacketDeliveryIntent.UnreliableSequenced, true);
				packet.WriteInt(grenadeManager.pendingInterruption[i].projectileId);
				packet.WriteVector3(grenadeManager.pendingInterruption[i].position);

				SendSecurePacket(packet);
			}
			grenadeManager.pendingInterruption.Clear();

			for (int i = 0; i < grenadeManager.pendingDamage.Count; i++)
			{
				SendPlayerHit(grenadeManager.pendingDamage[i].culprit, grenadeManager.pendingDamage[i].victimAvatar, grenadeManager.pendingDamage[i].itemId, grenadeManager.pendingDamage[i].damage, grenadeManager.pendingDamage[i].buff);
			}
			grenadeManager.pendingDamage.Clear();

			for (int i = 0; i < mineManager.pendingDamage.Count; i++)
			{
				SendPlayerHit(mineManager.pendingDamage[i].culpritPeer, mineManager.pendingDamage[i].victimPeer, mineManager.pendingDamage[i].weaponId, mineManager.pendingDamage[i].damage, mineManager.pendingDamage[i].buffApplied);
			}
			mineManager.pendingDamage.Clear();

			// A medkit heal is reported once for each increase of the consumables manager's index
			// while its timer is under 0.2 s. consumeIndex remembers the last index reported.
			if (AvatarManager.LocalAvatar != null 
			&& AvatarManager.LocalAvatar.pendingConsumable >= 0
			&& consumeIndex < consumablesManger.consumeIndex
			&& consumablesManger.consumeTimer < 0.2f)
			{
				consumeIndex = consumablesManger.consumeIndex;
				// The pending consumable holds the item id in its upper 16 bits.
				ConsumableItemData consumable = (ConsumableItemData)Settings.Instance.itemSettings.Items[AvatarManager.LocalAvatar.pendingConsumable >> 16].data;
				ConsumableEffect consumableEffect = consumable.effect;
				if (consumableEffect == ConsumableEffect.Healing)
				{
					int addHealth = (int)consumable.EffectHealth;
					if (AvatarManager.LocalAvatar != null)
					{
						// The heal bonus attribute is a percentage of the base heal. For example,
						// a 50-point kit with a bonus of 20 adds 10 for 60. The clamp only stops
						// the total going below 0.
						float healBonusValue = AvatarManager.LocalAvatar.attributes.GetCalculatedValue(AttributeType.RelativeTakenHealBonus) * 0.01f * addHealth;
						addHealth += (int)healBonusValue;
						addHealth = Mathf.Clamp(addHealth, 0, addHealth);
					}
					IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.Medkit, PacketDeliveryIntent.UnreliableSequenced, false);
					packet.WriteInt(serverPacketNumber++);
					packet.WriteInt(addHealth);
					SendSecurePacket(packet);
				}
			}
		}

		/// <summary>
		/// Resends the bot deaths from the last acknowledged index up to BotPacketId. Each entry
		/// writes killer, victim, character type and weapon. Nothing is sent until ClientState has
		/// given an acknowledgement, or when there is nothing new.
		/// </summary>
		private void SendBotDeathLog()
		{
			if (!IsReady || IsDisconnected)
				return;

			if (lastAcknowledgedBotDeathLog >= 0 && BotManager.BotPacketId > lastAcknowledgedBotDeathLog)
			{
				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.BotDeathLog, PacketDeliveryIntent.UnreliableSequenced, false);
				packet.WriteInt(BotManager.BotPacketId);
				for (int i = lastAcknowledgedBotDeathLog; i < BotManager.BotPacketId; i++)
				{
					packet.WriteInt(BotManager.botDeathLog[i].killerId);
					packet.WriteInt(BotManager.botDeathLog[i].victimId);
					packet.WriteInt((int)BotManager.botDeathLog[i].victimCharacterType);
					packet.WriteInt(BotManager.botDeathLog[i].weaponId);
				}
				packet.Send();
			}
		}

		/// <summary>
		/// Sends the whole game event pool every second, as a count followed by key and value
		/// pairs. The pool is not cleared here.
		/// </summary>
		private void SendGameEvents()
		{
			if (!IsReady || IsDisconnected)
				return;

			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.GameEvent, PacketDeliveryIntent.UnreliableSequenced, false);
			packet.WriteInt(gameEventManager.gameEventPool.Count);

			foreach(var item in gameEventManager.gameEventPool)
			{
				packet.WriteInt(item.Key);
				packet.WriteInt(item.Value);
			}

			packet.Send();

		}

		/// <summary>
		/// Passes the server's match id and zone id to quest progress, which handles the game
		/// event.
		/// </summary>
		private void ProcessServerGameEvent(IIncomingPacket packet)
		{
			string matchId = packet.ReadString();
			int zoneId = packet.ReadInt();

			QuestProgressManager.ProcessGameEvent(matchId, zoneId);
		}

		/// <summary>
		/// Applies the hit locally through the base class first and then reports it over the
		/// network.
		/// </summary>
		internal override void RequestHitPlayer(int shooterId, int victimInstance, int weaponId, int damage, bool buffApplied)
		{
			if (!IsReady || IsDisconnected)
				return;

			base.RequestHitPlayer(shooterId, victimInstance, weaponId, damage, buffApplied);
			SendPlayerHit(shooterId, victimInstance, weaponId, damage, buffApplied);
		}

		/// <summary>
		/// A successful pickup, an item id of 0 or more, is reported over the network. A local
		/// resource goes as ResourcePickUp; other loot goes as a LootState removal with mode 0,
		/// which remote OnLootState handlers act on.
		/// </summary>
		internal override int RequestItemPickup(int instanceId, out int pickedUpCount)
		{
			int itemId = base.RequestItemPickup(instanceId, out pickedUpCount);

			if (itemId >= 0)
			{
				if (ItemManager.GetIsLocalResource(itemId))
				{
					SendResourcePickUp(itemId, pickedUpCount);
				}
				else
				{
					IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.LootState, PacketDeliveryIntent.UnreliableSequenced, true);
					packet.WriteInt(0);
					packet.WriteInt(instanceId << 16 | itemId);
					packet.WriteInt(serverPacketNumber++);
					SendSecurePacket(packet);
				}

				analyticsSender.AddPickedUpLoot(itemId);
				gameEventManager.ItemPickedUp(itemId);

				ItemData itemData = Settings.Instance.itemSettings.Items[itemId].data;
				if (itemData.slot == SlotType.Consumables)
				{
					analyticsSender.AddPickedUpConsumable();
				}
				else if (itemData.slot == SlotType.PrimaryWeapon)
				{
					analyticsSender.AddPickedUpWeapon();
				}
			}

			return itemId;
		}

		private void SendResourcePickUp(int itemId, int amount)
		{
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.ResourcePickUp, PacketDeliveryIntent.UnreliableSequenced, true);
			// Amount goes above bit 16 and item id below.
			packet.WriteInt(amount << 16 | itemId);
			packet.WriteInt(serverPacketNumber++);
			SendSecurePacket(packet);
		}

		internal override void RequestGiveArmor(int armor)
		{
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.GiveArmor, PacketDeliveryIntent.UnreliableSequenced, false);
			packet.WriteInt(armor);
			packet.WriteInt(serverPacketNumber++);
			SendSecurePacket(packet);
		}

		internal override void RequestItemDrop(int itemId, Vector3 position, bool applyParabolicTrajectory = false)
		{
			if (itemId < 0) return;

			// Instance ids are grouped by peer so that clients do not pick the same id: peer 3
			// with offset 7 gives 1507. The id then goes into the high 16 bits of the LootState
			// word.
			int instanceId = LocalClientId * 500 + LootManager.instanceOffset++;

			LootManager.SetItem(instanceId, itemId, position);
			if (applyParabolicTrajectory)
			{
				LootManager.ApplyParabolicTrajectory(instanceId);
			}

			// Local resources are only spawned on this client. Other items are broadcast with a
			// nonzero mode, 65536 or 65537 when a thrown arc is wanted, which OnLootState reads as
			// a spawn with bit 0 as the arc flag.
			if (!ItemManager.GetIsLocalResource(itemId))
			{
				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.LootState, PacketDeliveryIntent.UnreliableSequenced, true);
				packet.WriteInt(65536 | ((applyParabolicTrajectory ? 1 : 0)));
				packet.WriteInt(instanceId << 16 | itemId);
				packet.WriteVector3(position);
				SendSecurePacket(packet);
			}
		}

		internal override int RequestChestDrop(int chestDataIndex, Vector3 position, int weapon1, int weapon2)
		{
			// The base class returns the new chest id, or a negative value when nothing was
			// dropped, in which case no packet is sent.
			int result = base.RequestChestDrop(chestDataIndex, position, weapon1, weapon2);

			if (result >= 0)
			{
				// Weapons are sent plus 1 so that -1, meaning none, becomes 0. OnChestDrop
				// subtracts the 1 again.
				weapon1 += 1;
				weapon2 += 1;

				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.ChestDrop, PacketDeliveryIntent.UnreliableSequenced, true);
				packet.WriteInt(result << 8 | chestDataIndex);
				packet.WriteVector3(position);
				packet.WriteInt(weapon1 << 16 | weapon2);
				SendSecurePacket(packet);
			}

			return result;
		}

		internal override void RequestAirdropOpen(int id)
		{
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.AirdropOpen, PacketDeliveryIntent.UnreliableSequenced, true);
			packet.WriteInt(id);
			SendSecurePacket(packet);
		}

		internal override void RequestChestOpen(int id)
		{
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.ChestOpen, PacketDeliveryIntent.UnreliableSequenced, true);
			packet.WriteInt(id);
			SendSecurePacket(packet);
		}

		/// <summary>
		/// Gathering reports the gathered amount as an anomaly resource pickup and separately marks
		/// the anomaly as gathered for the other clients.
		/// </summary>
		internal override void RequestGatherAnomaly(int id, out int gatheredAmount)
		{
			base.RequestGatherAnomaly(id, out gatheredAmount);

			SendResourcePickUp(ItemManager.AnomalyItemId, gatheredAmount);

			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.AnomalyGather, PacketDeliveryIntent.UnreliableSequenced, true);
			packet.WriteInt(id);

			SendSecurePacket(packet);
		}

		internal override void RequestApplyBuff(int itemId)
		{
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.ApplyBuff, PacketDeliveryIntent.UnreliableSequenced, false);
			packet.WriteInt(serverPacketNumber++);
			packet.WriteInt(itemId);
			SendSecurePacket(packet);
		}

		internal override void RequestMineHit(int mineId, int shooterId, int damage)
		{
			// Mine hits are sent with the TurretHit packet kind. Only hits by the local avatar
			// count toward inflicted damage.
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.TurretHit, PacketDeliveryIntent.UnreliableSequenced, false);
			packet.WriteInt(mineId);
			packet.WriteInt(shooterId);
			packet.WriteInt(damage);
			SendSecurePacket(packet);

			if (shooterId == AvatarManager.LocalAvatarId)
			{
				analyticsSender.AddInflictedDamage(damage);
			}
		}

		/// <summary>
		/// Routes a hit on a bot. It is ignored before the match is ready and for non-bots, and a
		/// bot being finished only takes KneeDamagePoint damage. A bot simulated by this client is
		/// hit directly; any other bot is hit through a RemoteBotHit packet sent only to its
		/// simulating peer.
		/// </summary>
		internal override void RequestHitBot(int victimId, int shooterId, int weaponId, int damage, int piercing, bool buffApplied)
		{
			if (!IsReady || IsDisconnected)
				return;

			AvatarController victim = AvatarManager.GetAvatar(victimId);

			if (victim == null || !victim.IsBot)
				return;

			if (victim.CurrentState == AvatarController.State.Finishing
				&& weaponId != KneeDamagePoint)
				return;

			if (shooterId == AvatarManager.LocalAvatarId)
			{
				analyticsSender.AddInflictedDamage(damage);
				analyticsSender.SetLastHitWeaponId(victimId, weaponId);
			}

			if (victim.peerId == AvatarManager.LocalAvatarId)
			{
				BotManager.HitBot(shooterId, victim, weaponId, damage, buffApplied);
			}
			else
			{
				// Info word: piercing from bit 16, damage in bits 1 to 15 and the buff flag in bit
				// 0. OnRemoteBotHit reads only the damage and the buff flag.
				int info = 0;
				info |= piercing << 16;
				info |= damage << 1;
				if (buffApplied)
					info |= 1;

				IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.RemoteBotHit, PacketDeliveryIntent.UnreliableSequenced, new[] { victim.peerId });
				packet.WriteInt(info);
				packet.WriteInt(weaponId);
				packet.WriteInt(shooterId);
				packet.WriteInt(victimId);
				SendSecurePacket(packet);

				// For remote bots the local shooter marks the victim and records the predicted
				// damage after armor for quests. For local bots this is left to HitBot.
				if (shooterId == AvatarManager.LocalAvatarId)
				{
					if (AvatarManager.LocalAvatar != null)
						AvatarManager.LocalAvatar.DeathMark(victim.id, weaponId);

					int fakeConvertedValue;
					int damageDone = PredictDamageWithArmor(weaponId, damage, victimId, out fakeConvertedValue);

					QuestProgressManager.ProcessDamageCausedFake(weaponId, damageDone);
				}
			}
		}

		internal void RequestTestBot(BotTest botTest)
		{
		}

		internal override void SendAnalyticsUseConsumable(ConsumableItemData consumable)
		{
			analyticsSender.SendUseConsumable(consumable);
		}

		internal override void SendAnalyticsExitMatch()
		{
			analyticsSender.SetMatchFinished(alivePlayersCount + 1, AnalyticsSender.MatchFinishReason.ExitMenu);
		}

		internal override void RequestFinishingHit(int killerId, int victimId)
		{
			AvatarController victimController = AvatarManager.GetAvatar(victimId);

			if (victimController == null)
				return;

			if (victimController.IsBot)
			{
				// A bot victim takes enough knee damage to go from the maximum knee health down to
				// the death threshold. With a death health of -20 and a maximum of 100, that is
				// 120.
				float miliseconds = Mathf.Abs(Settings.Instance.kneeStateSettings.deathHealth) + Settings.Instance.kneeStateSettings.kneeStateMaxHealth;
				RequestHitBot(victimId, killerId, KneeDamagePoint, (int)miliseconds, 1, false);
			}

			AvatarController killerController = AvatarManager.GetAvatar(killerId);
			if (killerController != null && killerController.IsBot)
			{
				float buffTime = Settings.Instance.kneeStateSettings.adrenalineBuffTime;
				float buffAmount = Settings.Instance.kneeStateSettings.adrenalineBuffAmount;
				killerController.AddBuff(BuffType.FinishingAdrenaline, (int)buffTime, 1, buffAmount, buffAmount);
			}

			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.FinishingHit, PacketDeliveryIntent.UnreliableSequenced, false);
			
			// The killer id goes above bit 16 and the victim id below.
			int data = 0;
			data |= killerId << 16;
			data |= victimId;

			packet.WriteInt(data);
			SendSecurePacket(packet);
		}

		/// <summary>
		/// Reads the word from WriteFinishingState. Bit 0 says a finishing move is in progress,
		/// bits 16 to 31 give the finisher and bits 1 to 15 the victim. If either avatar is
		/// unknown, nothing happens.
		/// </summary>
		private void ProcessFinishingStatePacket(IIncomingPacket packet)
		{
			int data = packet.ReadInt();
			if (Convert.ToBoolean(data & 1))
			{
				int culpritPeerId = (data >> 16) & 0xFFFF;
				int victimPeerId = (data >> 1) & 0x7FFF;
				AvatarController culprit = AvatarManager.GetAvatar (culpritPeerId);
				AvatarController victim = AvatarManager.GetAvatar (victimPeerId);

				if (culprit == null || victim == null)
					return;

				// When two players try to finish the same victim, the higher finisher id wins. If
				// the victim's current opponent is 2 and the new finisher is 5, both are cancelled
				// and 5 proceeds; with the ids the other way round, the new request is ignored.
				if (victim.CurrentState == AvatarController.State.Finishing)
				{
					if (victim.FinishingOpponentId < culpritPeerId)
					{
						AvatarController opponent = AvatarManager.GetAvatar(victim.FinishingOpponentId);
						opponent?.CancelFinishing();
						victim.CancelFinishing();
					}
					else
					{
						return;
					}
				}

				// The move starts only when the finisher is not already finishing and both avatars
				// have a nonzero state.
				if (culprit.CurrentState == AvatarController.State.Finishing || (byte)culprit.CurrentState == 0 || (byte)victim.CurrentState == 0)
					return;

				culprit.FinishingKiller(victim);
			}
		}

		private void WriteFinishingState(IOutgoingPacket packet, AvatarController avatar)
		{
			// A finishing move is reported only when the avatar has an enemy to finish and no knee
			// state buff. Otherwise the word is 0 and receivers ignore it.
			bool knockedByPlayer = avatar.CanFinishEnemy != null && !avatar.HasKneeStateBuff;

			int result = knockedByPlayer ? 1 : 0;

			if(knockedByPlayer)
			{
				result |= avatar.id << 16;
				result |= avatar.CanFinishEnemy.id << 1;
			}

			packet.WriteInt(result);
		}

		/// <summary>
		/// Handles the match result. It waits until loading is complete and the game state is
		/// active, and ignores results for another match id. A kicked player is reported with
		/// latency and sync counters and sent to the main menu; otherwise quest progress and the
		/// match-finished event are processed.
		/// </summary>
		private void ProcessMatchResult()
		{
			if (!InitComplete || Main.CurrentState != Main.State.Game)
			{
				return;
			}

			if (gameNetwork.MatchResultInfo != null)
			{
				if (gameNetwork.MatchResultInfo.matchId != gameNetwork.MatchInfo.matchId)
				{
					return;
				}

				if (gameNetwork.MatchResultInfo.playerKicked)
				{
					Main.SendAnalyticsEventGlobal(new AnalyticsData("AFKKick")
						.AddParam("Latency", Latency)
						.AddParam("IsReady", IsReady)
						.AddParam("SyncDeltaTime", Time.timeSinceLevelLoad + Time.unscaledDeltaTime - lastSyncReceived)
						.AddParam("SyncSent", syncSent)
						.AddParam("SyncReceved", syncReceived)
					);
					Main.LoadMainMenu(true, false);
					return;
				}
			}

			QuestProgressManager.ProcessMatchFinishedFake(gameNetwork.MatchResultInfo);

			// Exactly one passive ability report is expected from OnSync. Any other count is
			// reported to analytics but does not stop the result from being processed.
			if (PassiveAbilitiesReceived != 1)
			{
				Main.SendAnalyticsEventGlobal(new AnalyticsData("InvalidGamePassiveAbilities").AddParam("PassiveAbilitiesReceived", PassiveAbilitiesReceived));
			}

			Main.GameEventManager.MatchFinished(gameNetwork.MatchResultInfo);
		}
		internal override void LocalPlayerKnee()
		{
			analyticsSender.AddLocalPlayerKnee();
		}
		internal override void LocalPlayerStandup()
		{
			analyticsSender.LocalPlayerStandup();
		}
		internal override void BotKneeByLocalPlayer(int weaponId)
		{
			analyticsSender.AddBotKneeByLocalPlayer(weaponId);
		}
		internal void AddDisconnectTime(float time)
		{
			analyticsSender.AddDisconnectTime(time);
		}
		internal void DisconnectWindowStateChange(bool isOpen, int windowIndex, float totalTime)
		{
			analyticsSender.DisconnectWindowStateChange(isOpen, windowIndex, totalTime);
		}

		internal override void KnifeButtonPressed()
		{
			analyticsSender.KnifeButtonPressed();
		}

		private void SendMatchFinishedEvent()
		{
		}

		/// <summary>
		/// One queued retransmission. It is a class, so the decrement in Update changes the entry
		/// held in the list.
		/// </summary>
		private class SecurePacket
		{
			public IOutgoingPacket packet;
			public int sendCount;
		}
	}
}
