/*
 * Runs one match on the client as an abstract base that subclasses extend. The constructor reads
 * the settings for the chosen map and queues six loading steps. Each call to Load runs one step,
 * and InitComplete becomes true once the queue is empty. After that, Update ticks the managers
 * those steps created in a fixed order, and LateUpdate refreshes the HUD. The virtual Request
 * methods give local default handling that subclasses override, and the PredictDamage helpers work
 * out damage after modifiers, the shield buff and armor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Extensions;
using Client.Game.Airdrop;
using Client.Game.Buffs;
using Client.Game.Chest;
using Client.Game.HUD;
using Client.Game.Items;
using Client.Game.Vehicle;
using Client.Game.Zone;
using Client.MonoBehaviours;

using UnityEngine;

namespace Client.Game
{
    internal abstract class GameManager
    {
        #region Enum
        internal enum GameMode
        {
            Normal,
            BalanceTest,
            SoundTest,
            Tutorial
        }
        #endregion

        #region Api methods
        internal abstract PlayerInfo[] Clients { get; }
        internal abstract PlayerInfo LocalClient { get; }
        internal abstract int LocalClientId { get; }

        /// <summary>
        /// Time since the current scene loaded, so the clock restarts with each level rather than
        /// with the match object.
        /// </summary>
        internal virtual float GameTime { get { return Time.timeSinceLevelLoad; } }
        /// <summary>
        /// Load sets LoadingSteps to null after the last step runs, so this is false from
        /// construction until every queued step has run.
        /// </summary>
        internal virtual bool InitComplete { get { return LoadingSteps == null; } }

        internal abstract void RequestFinishingHit(int killerId, int victimid);
        #endregion

        #region Fields
        private bool localAvatarSpawned;
        /// <summary>
        /// Grows by scaled frame time only after ProcessLocalAvatarSpawned has set
        /// localAvatarSpawned; until then it stays zero.
        /// </summary>
        private float timeSinceLocalAvatarSpawn;

        private float lastFpsUpdateTime;
        private int lastFramesCount;
        /// <summary>
        /// Ring of per-second FPS samples, so the average covers about the last 15 samples.
        /// </summary>
        private readonly float[] fpsBuffer = new float[15];
        /// <summary>
        /// Counts every sample ever written and is never wrapped; Update takes it modulo the buffer
        /// length to pick the slot.
        /// </summary>
        private int fpsBufferIndex;

        internal readonly GameMode gameMode;
        internal readonly int locationId;
        internal int alivePlayersCount;
        internal bool IsBusy;
        internal float timeScale = 1f;
        internal bool IsEasyMode;
        internal InputManager inputManager;
        internal bool disableInputManager;
        internal RandomGenerator random = new RandomGenerator();
        #endregion

        #region Properties
        internal World World { get; private set; }
        internal GameAudioManager GameAudioManager { get; private set; }
        internal ItemManager ItemManager { get; private set; }
        internal CameraController CameraController { get; private set; }
        internal FogOfWarManager FogOfWarManager { get; private set; }
        internal AudibilityManager AudibilityManager { get; private set; }
        internal EffectManager EffectManager { get; private set; }
        internal TransparentBuildingManager TransparentBuildingManager { get; private set; }
        internal BushManager BushManager { get; private set; }
        internal AirdropManager AirdropManager { get; private set; }
        internal ChestManager ChestManager { get; private set; }
        internal AvatarManager AvatarManager { get; private set; }
        internal BotManager BotManager { get; private set; }
        internal LootManager LootManager { get; private set; }
        internal VehicleManager VehicleManager { get; private set; }
        internal Settings.ZoneSettings zoneSettings;
        internal Settings.AirdropSettings airdropSettings;
        internal Settings.ChestLootSettings chestLootSettings;
        internal Laser Laser { get; private set; }
        internal readonly LocalResourceDrop localResourceDrop;
        internal QuestsProgressManager QuestProgressManager { get; private set; }
        internal ConsumablesManager consumablesManger;
        internal GrenadeManager grenadeManager;
        internal MineManager mineManager;
        internal ReflectionManager reflectionManager;
        internal RTGameEventManager gameEventManager;
        internal GameZoneManager gameZoneManager;
        internal Chest.AnomalyManager anomalyManager;

        public float TimeSinceLocalAvatarSpawn { get { return timeSinceLocalAvatarSpawn; } }

        public Vector3 MapOffset { get; private set; }

        internal HUDView HUD { get; private set; }

        internal NotificationManager NotificationManager { get; private set; }

        /// <summary>
        /// Linear search on peerId that returns the default value when no client matches.
        /// </summary>
        internal PlayerInfo GetClient(int clientId) => Clients.FirstOrDefault(c => c.peerId == clientId);

        internal ZoneInfoProcessor ZoneInfoProcessor { get; private set; }

        /// <summary>
        /// Get the value indicating if it is night
        /// </summary>
        internal bool IsNight { get; }

        /// <summary>
        /// Each step receives this manager and builds part of it. Later steps and Update depend on
        /// the objects earlier steps create, so steps must run in the queued order.
        /// </summary>
        protected Queue<Action<GameManager>> LoadingSteps { get; private set; }
        
        /// <summary>
        /// Get the value indicating the progress (from 0% to 100%) of initializing the game.
        /// </summary>
        /// <value>The value indicating of the loading.</value>
        internal float LoadingProgress { get; private set; }

        /// <summary>
        /// Avarage Fps in the last 15 secs
        /// </summary>
        internal float AverageFpsInLast15Sec
        {
            get
            {
                // Only slots already written are averaged. After 4 samples count is 4; from the
                // 15th sample on, all 15 slots are used.
                int count = fpsBuffer.Length > fpsBufferIndex ? fpsBufferIndex : fpsBuffer.Length;
                if (count == 0)
                {
                    // Returns zero before the first sample exists, which also avoids dividing by
                    // zero.
                    return 0;
                }
                float averageFps = 0;
                for (int i = 0; i < count; i++)
                {
                    averageFps += fpsBuffer[i];
                }
                return averageFps / count;
            }
        }

        /// <summary>
        /// Game Fps
        /// </summary>
        internal float Fps { get; private set; }
        #endregion

        #region Functions
        /// <summary>
        /// Initialize the specified gameMode.
        /// </summary>
        /// <param name="gameMode">Game mode.</param>
        /// <param name="gameMapSettingsIndex">game map settings index</param>
        internal GameManager(GameMode gameMode, int gameMapSettingsIndex)
        {
            // The same index selects the zone, airdrop and chest-loot settings below, so it must
            // be valid for all three settings arrays.
            this.locationId = gameMapSettingsIndex;

            this.gameMode = gameMode;
            zoneSettings = Settings.Instance.mapZoneSettings.zoneSettings[gameMapSettingsIndex];
            airdropSettings = Settings.Instance.mapAirdropSettings.airdropSettings[gameMapSettingsIndex];
            chestLootSettings = Settings.Instance.mapChestLootSettings.chestLootSettings[gameMapSettingsIndex];

            IsNight = DateTime.Now.Hour >= 0 && DateTime.Now.Hour < 6;

            localResourceDrop = new LocalResourceDrop(this);
            QuestProgressManager = new QuestsProgressManager(this);
            lastFpsUpdateTime = Time.unscaledTime;

            // Six steps follow. Five of them each add 0.15 to LoadingProgress, so it reaches 0.75
            // when loading ends, and the last step adds nothing.
            LoadingSteps = new Queue<Action<GameManager>>();

            LoadingSteps.Enqueue((gameManager) =>
            {
                // The scene must contain an object named "World" with a World component; MapOffset
                // is built from its left and bottom edges and later passed to ZoneInfoProcessor.
                World = GameObject.Find("World").GetComponent<World>();
                GameAudioManager = new GameAudioManager(this);

                gameManager.MapOffset = new Vector3(World.left, 0, World.bottom);
                gameManager.ItemManager = new ItemManager();
                gameManager.LoadingProgress += 0.15f;
            });

            LoadingSteps.Enqueue((gameManager) =>
            {
                gameManager.Laser = new Laser(gameManager);
                gameManager.AvatarManager = new AvatarManager(gameManager);
                gameManager.BotManager = new BotManager(gameManager);
                // AudibilityManager takes the AvatarManager built just above, so the two lines
                // must stay in this order.
                gameManager.AudibilityManager = new AudibilityManager(gameManager.AvatarManager);
                gameManager.CameraController = new CameraController(gameManager);
                gameManager.HUD = new HUDView(gameManager);
                gameManager.VehicleManager = new VehicleManager(gameManager);
                NotificationManager = new NotificationManager(gameManager);
                gameManager.LoadingProgress += 0.15f;
            });

            LoadingSteps.Enqueue((gameManager) =>
            {
                gameManager.FogOfWarManager = new FogOfWarManager(gameManager);
                gameManager.LoadingProgress += 0.15f;
            });

            LoadingSteps.Enqueue((gameManager) =>
            {
                gameManager.LootManager = new LootManager(gameManager);
                gameManager.LoadingProgress += 0.15f;
            });

            LoadingSteps.Enqueue((gameManager) =>
            {
                gameManager.inputManager = new InputManager(gameManager);
                gameManager.EffectManager = new EffectManager();
                gameManager.EffectManager.PreloadEffects();
                gameManager.TransparentBuildingManager = new TransparentBuildingManager();
                gameManager.BushManager = new BushManager();
                gameManager.AirdropManager = new AirdropManager(this);
                gameManager.ChestManager = new ChestManager(this);
                gameManager.consumablesManger = new ConsumablesManager(gameManager);
                gameManager.grenadeManager = new GrenadeManager(gameManager);
                gameManager.mineManager = new MineManager(gameManager);
                gameManager.reflectionManager = new ReflectionManager();
                gameManager.gameEventManager = new RTGameEventManager(gameManager);
                gameManager.gameZoneManager = new GameZoneManager(gameManager);
                gameManager.anomalyManager = new AnomalyManager(gameManager);
                // Sets the global shader vector "_Zone" to fixed starting values before any zone
                // update runs.
                Shader.SetGlobalVector("_Zone", new Vector4(0, 0, float.MaxValue, float.MaxValue));
                gameManager.LoadingProgress += 0.15f;
            });

            LoadingSteps.Enqueue((gameManager) =>
            {
                // These resets use LootManager, ChestManager and anomalyManager from earlier
                // steps, so this step has to stay last.
                gameManager.LootManager.ResetItems();
                gameManager.ChestManager.ResetChests();
                gameManager.anomalyManager.ResetAnomalies();
                gameManager.AvatarManager.InitializePool();
                // Created last; Update calls ZoneInfoProcessor.Update, so Update needs
                // InitComplete to be true first.
                ZoneInfoProcessor = new ZoneInfoProcessor(this, MapOffset);
            });
        }

        internal virtual void Stop ()
        {
            
        }

        /// <summary>
        /// Calls into every manager the loading steps create, so it must not run before
        /// InitComplete is true.
        /// </summary>
        internal virtual void Update()
        {
            lastFramesCount++;
            // A sample is taken once more than a second of unscaled time has passed. Fps is the
            // number of frames counted in that window, so it is not affected by timeScale or
            // Time.timeScale.
            if (Time.unscaledTime - lastFpsUpdateTime > 1f)
            {
                lastFpsUpdateTime = Time.unscaledTime;
                Fps = lastFramesCount;
                lastFramesCount = 0;
                lastFpsUpdateTime = Time.unscaledTime;
                // The slot comes from the index before it is incremented. On the 16th sample,
                // index 15 gives slot 0, which overwrites the oldest value.
                int i = fpsBufferIndex % fpsBuffer.Length;
                fpsBufferIndex++;
                fpsBuffer[i] = Fps;
            }

            // disableInputManager lets player input be skipped while every other system keeps
            // updating.
            if (!disableInputManager)
            {
                inputManager.Update();
            }
            BotManager.Update();
            LootManager.Update();
            AvatarManager.Update();
            AirdropManager.Update();
            ChestManager.Update();
            anomalyManager.Update();
            FogOfWarManager.Update();
            AudibilityManager.Update();
            consumablesManger.Update();
            grenadeManager.Update();
            mineManager.Update();
            VehicleManager.Update();
            EffectManager.Update();
            TransparentBuildingManager.Update();
            Laser.Update();
            ZoneInfoProcessor.Update();
            NotificationManager.Update();
            GameAudioManager.Update();

            if (localAvatarSpawned)
            {
                // Uses scaled deltaTime, so this timer slows with the game, unlike the FPS clock.
                timeSinceLocalAvatarSpawn += Time.deltaTime;
            }

            // Camera and quest progress update after the avatars and the other managers have moved
            // this frame.
            CameraController.Update();
            QuestProgressManager.Update();
        }

        internal virtual void LateUpdate ()
        {
            // Runs in the late pass, so the HUD shows state after every manager has updated this
            // frame.
            HUD.Update();
        }

        internal void Load()
        {
            // Each call runs exactly one step, so the caller can spread loading over several
            // frames and read LoadingProgress between calls. Once the queue is empty and set to
            // null, further calls do nothing.
            if (LoadingSteps != null)
            {
                LoadingSteps.Dequeue()(this);
                if (LoadingSteps.Count == 0)
                {
                    LoadingSteps = null;
                }
            }
        }

        /// <summary>
        /// Checks each avatar against a circle on the horizontal plane, so height differences are
        /// ignored. Each avatar hit is passed to RequestHitPlayer with its peerId. The excluded
        /// avatar is matched on id, not peerId.
        /// </summary>
        internal virtual void RequestExplosion(int shooterId, int weaponId, Vector3 center, float radius, int damage, int excludeAvatar, bool buff = false)
        {
            for (int i = 0; i < AvatarManager.avatars.Count; i++)
            {
                var a = AvatarManager.avatars[i];
                if (a.Health <= 0)
                {
                    continue;
                }
                // Only avatars on foot or kneeling can be hit; any other state is skipped.
                if (a.CurrentState != AvatarController.State.Foot && a.CurrentState != AvatarController.State.Knee)
                {
                    continue;
                }
                if (a.IsBot || a.id == excludeAvatar)
                {
                    continue;
                }
                var position = a.character.transform.position;
                if (Vector2.Distance(new Vector2(position.x, position.z), new Vector2(center.x, center.z)) <= radius)
                {
                    RequestHitPlayer(shooterId, a.peerId, weaponId, damage, buff);
                }
            }
        }

        internal virtual void RequestHitPlayer(int shooterId, int victimInstance, int weaponId, int damage, bool buffApplied)
        {
            // Returns unless shooterId is at least 200 and victimInstance is below 200.
            if (shooterId < 200 || victimInstance >= 200)
            {
                return;
            }
            var shooterAvatar = AvatarManager.GetAvatar(shooterId);
            var victimAvatar = AvatarManager.GetAvatar(victimInstance);
            // Goes on only when the shooter is the local avatar and the victim exists and is not a
            // bot.
            if (victimAvatar == null || victimAvatar.IsBot || shooterAvatar == null || shooterAvatar.peerId != AvatarManager.LocalAvatarId)
            {
                return;
            }

            for (var i = 0; i < victimAvatar.passiveSkills.Count; i++)
            {
                var item = Settings.Instance.itemSettings.Items[victimAvatar.passiveSkills[i]];
                var ps = item.data as PassiveSkill;
                // For each passive skill on the victim that triggers on Hit and returns damage,
                // the knife item is used to deal amount percent of the damage. For example, damage
                // 40 with amount 25 gives 40 * 25 * 0.01 = 10.
                if (ps != null && ps.condition == PassiveSkill.Condition.Hit && ps.action == PassiveSkill.Action.ReturnDamage)
                {
                    BotManager.HitBot(victimInstance, shooterAvatar, ItemManager.knifeItemId, damage * ps.amount * 0.01f, false, false);
                }
            }
        }

        internal virtual int RequestItemPickup(int itemInstanceId, out int pickedUpCount)
        {
            // By default the pickup is resolved locally by LootManager, which returns its result
            // and the count taken.
            return LootManager.PickupItem(itemInstanceId, out pickedUpCount);
        }

        /// <summary>
        /// Does nothing here; subclasses override it to act on the request.
        /// </summary>
        internal virtual void RequestGiveArmor(int armor)
        {
        }

        internal virtual void RequestItemDrop(int itemId, Vector3 position, bool applyParabolicTrajectory = false)
        {
        }

        internal virtual int RequestChestDrop(int chestDataIndex, Vector3 position, int weapon1, int weapon2)
        {
            // Adds the chest locally with -1 as the last argument, and returns whatever AddChest
            // returns.
            return ChestManager.AddChest(chestDataIndex, position, weapon1, weapon2, -1);
        }

        internal virtual void RequestGatherAnomaly(int id, out int gatheredAmount)
        {
            // Marks the anomaly gathered, then reports the amount of the anomaly resource that the
            // local drop picks up.
            anomalyManager.GatherAnomaly(id);
            gatheredAmount = localResourceDrop.PickUpResource(ItemManager.AnomalyItemId);
        }

        internal virtual void RequestAirdropOpen(int id)
        {
        }

        internal virtual void RequestChestOpen(int id)
        {
        }

        internal virtual void RequestLocalPlayerEquip(int itemId, Items.EquipmentSlotType equipmentSlot = EquipmentSlotType.None)
        {
            if (AvatarManager.LocalAvatar != null)
            {
                AvatarManager.LocalAvatar.Equipment.EquipItem(itemId, equipmentSlot);
                // Attributes are recalculated and the weapon reset only when the equipped item
                // belongs to the primary weapon slot type; other items just change the equipment.
                if (Settings.Instance.itemSettings.Items[itemId].data.slot == SlotType.PrimaryWeapon)
                {
                    AvatarManager.LocalAvatar.CalculateAttributes();
                    AvatarManager.LocalAvatar.ResetWeapon(false);
                }
            }
        }

        internal virtual void RequestLocalPlayerUnequip(Items.EquipmentSlotType slot)
        {
            if (AvatarManager.LocalAvatar != null)
            {
                int itemId = AvatarManager.LocalAvatar.Equipment.PeekItem(slot);
                // A negative id from PeekItem is treated as an empty slot, so nothing is
                // unequipped.
                if (itemId >= 0)
                {
                    AvatarManager.LocalAvatar.Equipment.UnequipItem(slot);
                    if (Settings.Instance.itemSettings.Items[itemId].data.slot == SlotType.PrimaryWeapon)
                    {
                        AvatarManager.LocalAvatar.CalculateAttributes();
                        AvatarManager.LocalAvatar.ResetWeapon(false);
                    }
                }
            }
        }

        internal virtual void RequestApplyBuff(int itemId)
        {
        }

        internal virtual void RequestMineHit(int mineId, int shooterId, int damage)
        {
        }

        internal virtual void RequestHitBot(int victimId, int shooterId, int weaponId, int damage, int piercing, bool buffApplied)
        {
        }

        /// <summary>
        /// Looks up both avatars by id and uses the overload below. The victim must resolve to an
        /// avatar whenever a source position or a shooter is present, because its position is read.
        /// </summary>
        internal Vector3 GetDeathShotImpulse(int shooterAvatarId, int victimAvatarId, int damage, Vector3 damageSourcePosition = default(Vector3))
        {
            var shooterAvatar = AvatarManager.GetAvatar(shooterAvatarId);
            var victimAvatar = AvatarManager.GetAvatar(victimAvatarId);
            return GetDeathShotImpulse(shooterAvatar, victimAvatar, damage, damageSourcePosition);
        }

        internal Vector3 GetDeathShotImpulse(AvatarController shooterAvatar, AvatarController victimAvatar, int damage, Vector3 damageSourcePosition = default(Vector3))
        {
            Vector3 impulse = new Vector3();
            float shotImpulseCoef = 0;
            // A zero vector counts as no source position. With neither a source nor a shooter, the
            // result stays zero.
            if (damageSourcePosition != Vector3.zero || shooterAvatar != null)
            {
                if (damageSourcePosition != Vector3.zero)
                {
                    impulse = victimAvatar.character.transform.localPosition - damageSourcePosition;
                    // An explicit damage source pushes away from that point with a fixed
                    // coefficient of 1000, whatever the weapon.
                    shotImpulseCoef = 1000;
                }
                else if (shooterAvatar != null)
                {
                    int itemId = shooterAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                    if (itemId < 0)
                    {
                        // Falls back to the melee weapon when no primary weapon is equipped. If
                        // neither is a weapon, the coefficient stays 0 and the power is clamped up
                        // to impulseMinPower.
                        itemId = shooterAvatar.Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
                    }
                    impulse = victimAvatar.character.transform.localPosition - shooterAvatar.character.transform.localPosition;
                    var weaponData = Settings.Instance.itemSettings.GetItem(itemId) as WeaponItemData;
                    if (weaponData != null)
                    {
                        shotImpulseCoef = weaponData.shotImpulseCoef;
                    }
                }
                var sqrDist = impulse.sqrMagnitude;
                if (sqrDist > 0)
                {
                    // Power falls with squared distance, which is floored at 1. For example,
                    // damage 50 with coefficient 1000 at squared distance 25 gives 2000 before the
                    // clamp. Dividing by the distance then sets the vector's length to the clamped
                    // power.
                    float impulsePower = damage * shotImpulseCoef / Mathf.Max(1, sqrDist);
                    impulsePower = Mathf.Clamp(impulsePower, Settings.Instance.playerSettings.impulseMinPower, Settings.Instance.playerSettings.impulseMaxPower);
                    impulse *= impulsePower / Mathf.Sqrt(sqrDist);
                }
            }
            return impulse;
        }

        /// <summary>
        /// Starts the spawn timer that Update advances; there is no shown way to stop or reset it.
        /// </summary>
        public void ProcessLocalAvatarSpawned()
        {
            localAvatarSpawned = true;
        }

        /// <summary>
        /// Analytics and input hooks below do nothing here; subclasses may override them.
        /// </summary>
        internal virtual void SendAnalyticsBotKill(int playerId, int weaponId)
        {
        }

        internal virtual void SendAnalyticsUseConsumable(Items.ConsumableItemData consumable)
        {
        }

        internal virtual void SendAnalyticsExitMatch()
        {

        }

        internal virtual void LocalPlayerKnee()
        {

        }

        internal virtual void LocalPlayerStandup()
        {

        }

        internal virtual void BotKneeByLocalPlayer(int weaponId)
        {
        }

        internal virtual void KnifeButtonPressed()
        {
        }

        internal virtual void ZoneCrossed(int index)
        {

        }

        /// <summary>
        /// Calculates the damage with victim and shooter modifiers.
        /// </summary>
        /// <returns>The damage with buffs.</returns>
        /// <param name="weaponId">Weapon identifier.</param>
        /// <param name="damage">Damage.</param>
        internal virtual int PredictDamageWithBuffs(int weaponId, int damage, int shooterId, int victimId)
        {
            // A missing shooter returns the raw damage untouched, so neither modifiers nor the
            // shield apply; a missing victim returns 0.
            var shooterInfo = AvatarManager.GetAvatar(shooterId);
            if (shooterInfo == null)
            {
                return damage;
            }
            var victimInfo = AvatarManager.GetAvatar(victimId);
            if (victimInfo == null)
            {
                return 0;
            }
            return PredictDamageWithBuffs(weaponId, damage, shooterInfo, victimInfo);
        }

        /// <summary>
        /// Calculates the damage with victim and shooter modifiers.
        /// </summary>
        /// <returns>The damage with buffs.</returns>
        /// <param name="weaponId">Weapon identifier.</param>
        /// <param name="damage">Damage.</param>
        internal virtual int PredictDamageWithBuffs(int weaponId, int damage, AvatarController shooterAvatar, AvatarController victimAvatar)
        {
            // Uses the victim's buff in slot 4, the same slot PredictDamageWithArmor reads as the
            // shield amount.
            BuffInfo buff = victimAvatar.buffs[4];
            ItemModifier shooterMod = null;
            if (shooterAvatar != null)
            {
                if (shooterAvatar.isLocalAvatar)
                {
                    // Only the local shooter records a death mark for the victim and weapon, and
                    // this happens before any modifier is applied.
                    shooterAvatar.DeathMark(victimAvatar.id, weaponId);
                }
                if (shooterAvatar.Modifiers.TryGetValue(weaponId, out shooterMod))
                {
                    // The multiplier is applied and truncated, then the flat bonus is added. For
                    // example, 40 * 1.5 = 60, plus 5 gives 65.
                    damage = (int)(damage * shooterMod.relativeDamage);
                    damage += (int)shooterMod.damage;
                }
            }
            
            if (buff.isActive)
            {
                // The shield takes up to its amount. For example, 30 damage against a shield of 12
                // leaves 18 damage and 0 shield, which deactivates the buff.
                float damageToShield = Mathf.Min(damage, buff.amount);
                buff.amount -= damageToShield;
                damage -= (int)damageToShield;
                if (buff.amount == 0)
                {
                    buff.isActive = false;
                }
            }
            return damage;
        }

        /// <summary>
        /// Calculates the damage with armor penetration
        /// </summary>
        /// <returns>The damage with armor.</returns>
        /// <param name="weaponId">Weapon identifier.</param>
        /// <param name="damage">Damage.</param>
        /// <param name="victimId">Avatar id.</param>
        /// <param name="armorAfterHit">Reduced armor after hit</param>
        internal virtual int PredictDamageWithArmor(int weaponId, int damage, int victimId, out int armorAfterHit)
        {
            // armorAfterHit is set to 0 before the null check, so a missing victim returns 0
            // damage with 0 armor.
            AvatarController victim = AvatarManager.GetAvatar(victimId);
            armorAfterHit = 0;

            if (victim == null)
            {
                return 0;
            }

            // The shield amount counts only while the buff is active; otherwise 0 is passed on.
            float shieldBuff = victim.buffs[4].isActive ? victim.buffs[4].amount : 0f;
            return PredictDamageWithArmor(weaponId, damage, victim.Armor, shieldBuff, out armorAfterHit);
        }

        /// <summary>
        /// Calculates the damage with armor penetration
        /// </summary>
        /// <returns>The damage with armor.</returns>
        /// <param name="weaponId">Weapon identifier.</param>
        /// <param name="damage">Damage.</param>
        /// <param name="armor">Armor of the victim.</param>
        /// <param name="shieldBuffAmount">Amount of the victim's shield buff.</param>
        /// <param name="armorAfterHit">Reduced armor after hit</param>
        internal virtual int PredictDamageWithArmor(int weaponId, int damage, int armor, float shieldBuffAmount, out int armorAfterHit)
        {
            // Without weapon data, the full damage is returned and the armor is unchanged.
            var weaponData = Settings.Instance.itemSettings.GetItem(weaponId) as WeaponItemData;
            
            if (weaponData == null)
            {
                armorAfterHit = armor;
                return damage;
            }

            float armorPiercing = weaponData.GetArmorPiercing();
            int reducabelArmor = (int)shieldBuffAmount;
        
            // The armor-piercing fraction of the damage, truncated, is what gets returned. The
            // rest is taken from armor.
            var damageOnShield = (int)(damage * armorPiercing);
            var damageOnHealth = damage - damageOnShield;
            
            // This can go negative and is returned as is; it is not clamped at zero.
            armorAfterHit = armor - damageOnHealth;
            
            if (armorAfterHit + reducabelArmor < 0)
            {

                // Damage left after armor and shield is added to the returned value. For example,
                // damage 100 with piercing 0.3 against armor 50 and no shield gives 30 on shield
                // and 70 on armor. armorAfterHit is then -20, so the result is 30 + 20 = 50.
                damageOnShield += -(armorAfterHit + reducabelArmor);
            }

            return damageOnShield;
        }
        #endregion
    }
}
