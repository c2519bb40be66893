/*
 * Drives one in-game avatar. It owns the instantiated Character prefab, its pooled weapon models,
 * buffs, stealth and audibility zone counters, and an AttributesContainer. Update is called once
 * per frame and dispatches on CurrentState. The Foot branch runs Move, Look and either Weapon or
 * Melee, and UsingConsumable, Gush, Dash, Roll, Stunned, Parachute, Knee, InVehicle and Finishing
 * each have their own branch. Equipment, Inventory, Clips and passive skills feed
 * CalculateAttributes, and speed, damage, clip size and weapon state timings all read from that
 * attribute set. The constructor builds the scene objects with the character inactive, and
 * Initialize then supplies the id, skin, skills and attributes and activates the character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Collections;
using Client.Game.AvatarStates;
using Client.Game.Items;
using Client.Lobby.Character;
using Client.MonoBehaviours;
using Client.Network.Lobby.Skills;
using UnityEngine;
using Client.Game.Attributes;
using Client.Game.Buffs;
using UnityEngine.AI;
using Client.Game.Trajectories;

namespace Client.Game
{
	public class AvatarController
	{
		/// <summary>
		/// Layers are held in two forms. The NameToLayer values are layer indices, compared against
		/// or assigned to gameObject.layer. The GetMask values below are bit masks for physics
		/// queries.
		/// </summary>
		public static readonly int playerLayer = LayerMask.NameToLayer("Player");
		public static readonly int playerHitLayer = LayerMask.NameToLayer("PlayerHitCollider");
		public static readonly int laserHitLayer = LayerMask.NameToLayer("LaserHitCollider");

		public static readonly int playerLayerMask = LayerMask.GetMask("Player");
		public static readonly int playerHitLayerMask = LayerMask.GetMask("PlayerHitCollider");
		public static readonly int laserHitLayerMask = LayerMask.GetMask("LaserHitCollider");
		/// <summary>
		/// The default mask for shot rays, stealth facing checks and ground probes. It hits every
		/// layer except Bounding, Item, Ignore Raycast and the laser hit collider layer.
		/// </summary>
		public static readonly int hitMask = ~LayerMask.GetMask(
			"Bounding", "Item", "Ignore Raycast"
		) & ~laserHitLayerMask;

		private static readonly int boundingLayer = LayerMask.NameToLayer("Bounding");
		/// <summary>
		/// This resolves to the same "Player" layer as playerLayer. Update moves
		/// character.boundingSphere onto it while the Shield buff is active and back to
		/// boundingLayer when the buff ends.
		/// </summary>
		private static readonly int shieldLayer = LayerMask.NameToLayer("Player");

		public bool isLocalAvatar;
		private readonly ConsumableBulletsLauncher consumableBulletLauncher;
		internal NavMeshAgent navMeshAgent;
		/// <summary>
		/// This is a struct, so its fields are set in place on this field. CancelFinishing clears
		/// it by assigning a fresh default value.
		/// </summary>
		private FinishingStateInfo finishingStateInfo;
		public AvatarController LastKiller { get; set; }
		public AvatarController CanFinishEnemy { get; set; }
		internal RecoilController recoilController = new RecoilController();
		/// <summary>
		/// Game time until which the avatar may not move. GetModifiedVelocityAttribute returns 0
		/// before it, and the Foot and Knee branches skip Move and Look. Kneeling and rising set
		/// it, and Stunned pushes it forward every frame.
		/// </summary>
		private float avatarStoppedTime;
		private CharacterSkinnedMeshCreator.ISkinnedMeshCreateOperation skinCreateOperation;
		private GameObject shadow;

		internal const float MaxVehicleEnterDistance = 3.5f;
		private const float dampTime = 0.03f;

		internal readonly AvatarManager avatarManager;
		internal Weapon primaryWeapon;
		internal Weapon secondaryWeapon;
		internal GameObject consumableObject;
		private GameObject consumableEnemyDirectionLine;
		private GameObject laserHitColliderObj;
		/// <summary>
		/// Remembered so that LoadWeapon and LoadSecondaryWeapon can give a weapon newly popped
		/// from the pool the same stealth transparency as the body.
		/// </summary>
		private bool isWeaponTransparent;
		private float lastWeaponOpacity;
		private State prevState;
		private Drone drone;
		private Animator parachuteAnim;
		public readonly Character character;
		private CharacterAnimatorFacade animator;
		internal readonly VisibleBehaviour visibleBehaviour;
		public Transform autoAimSphere;
		public Transform autoShootSphere;
		/// <summary>
		/// Counts of overlapping stealth zones, not flags. Entering A, entering B and then leaving
		/// A leaves the first count at 1, so the avatar still counts as inside. The second counter
		/// counts only zones that hide the avatar.
		/// </summary>
		private int stealthAvatarZoneInfluence;
		private int stealthAvatarZoneInvisibleInfluence;
		private WeaponState weaponState;
		private readonly CharacterController characterController;
		private readonly Renderer[] renderers;
		private bool isEnabledLocalTransformSimulation;
		internal RagdollObject ragdoll;
		public bool isRemoteBot;
		/// <summary>
		/// nextShotTime is the earliest game time of the next shot or swing. currentShot is the
		/// index of the next shot inside a burst and is reset to 0 when a burst ends or a clip runs
		/// dry.
		/// </summary>
		private float nextShotTime;
		private int currentShot;
		internal float lastReceivedTime;
		private float seatModeProgress;
		private bool triggerState;
		private int lastWeaponId;
		private int lastSecondaryWeaponId;
		private float meleeHitTimer;
		private int weaponBeforeGush;
		public int passiveHash;
		private readonly AudioSource stealthZoneInvisibleEnterAudioSource;
		private readonly AudioSource stealthZoneInvisibleExitAudioSource;
		private readonly AudioSource stealthZoneNonInvisibleEnterAudioSource;
		private float moveNoiseRecheckTime;
		internal bool isLeftFootprint;
		internal Vector3 lastFootprintPos;
		public bool inAim;
		private Vector3 lastPos;
		private bool inStealthMode;
		private float characterTransparencyProgress;
		private float delayBeforeNextStealthNoise;
		private float lastRotation;
		private float delayBeforeRandomBushEffect;
		private float nextStealthEnemyDirectCheckTime;
		private bool otherAvatarIsDirected;
		private bool otherAvatarIsNear;
		private WeaponState lastRemoteWeaponState;
		internal float lastVisibleTimeForBot;
		internal float SpecMaxHealth;
		internal float SpecMaxArmor;
		internal float SpecSpeed;
		private bool healthDependentAttributes;
		/// <summary>
		/// A bitmask of InvisibleFlags. 0 means fully visible (see Visible). Several places strip
		/// the Skill bit for the local avatar so the player still sees their own weapon under an
		/// invisibility skill.
		/// </summary>
		private int invisible;
		internal float LastVisibleTime;
		private Vector3 wishDirection;
		internal int attackConumablesUsed;
		public Vector3 ShotDirection;
		public bool HealthInited;
		private float lastBleedTime;
		private float lastBurnTime;
		private bool gushLeftShot;
		internal float consumableUseStartTime;
		internal float consumableUseEndTime;
		internal int consumableInApply;
		internal float consumableApplyEndTime;
		private bool delayAfterUsage;
		internal byte consumableUsageIndex;
		public float dashEndTime;
		private float timeSinceWeaponStateStart;

		/// <summary>
		/// Clips maps a base ammo item id to the rounds in the loaded magazine. Inventory maps an
		/// item id to a count: reserve rounds for ammo items, 1 for granted skills and passives,
		/// and stock for consumables.
		/// </summary>
		public readonly Dictionary<int, int> Clips = new Dictionary<int, int>();
		public readonly Dictionary<int, int> Inventory = new Dictionary<int, int>();
		internal readonly Dictionary<int, ItemModifier> Modifiers = new Dictionary<int, ItemModifier>();
		public readonly Equipment Equipment = new Equipment();
		public readonly List<int> passiveSkills = new List<int>();
		public readonly List<LocalBuffInfo> LocalBuffs = new List<LocalBuffInfo>();
		private AvatarPickUpChecker canPickUpChecker = new AvatarPickUpChecker();
		private bool weaponVisible = true;
		/// <summary>
		/// Indexed by (int)BuffType. The constructor adds 16 entries, so every BuffType value used
		/// as an index must be below 16. buffEffects below uses the same indices.
		/// </summary>
		internal List<BuffInfo> buffs = new List<BuffInfo>(16);
		private State lastState = State.Foot;
		private State currentState = State.Foot;
		/// <summary>
		/// The ids and the zone objects are kept at matching indices.
		/// RemoveStealthAvatarZoneInfluence removes entry i from both with the same swap-with-last
		/// step so the two stay aligned.
		/// </summary>
		internal readonly FastBag<int> stealthAvatarZoneInvisibleIds = new FastBag<int>(8, "Invisible avatar zone ids");
		private readonly FastBag<StealthAvatarZone> stealthAvatarZones = new FastBag<StealthAvatarZone>(10, "Stealth avatar zones");
		internal readonly AttributesContainer attributes = new AttributesContainer();
		private readonly SmartModifier seatModeVelocityModifier = new SmartModifier();
		private readonly SmartModifier velocityModifier = new SmartModifier();
		private readonly SmartModifier damageModifier = new SmartModifier();
		private readonly SmartModifier protectionModifier = new SmartModifier();
		internal List<int> seenAvatars = new List<int>(50);
		private readonly List<Collider> savedMeleeHitColliders = new List<Collider>();
		internal string skinName = "BaseBandit";
		/// <summary>
		/// Picked once per avatar between the settings' min and max. UpdateInvisibleEffect uses it
		/// as the length of the gray-then-fade transition.
		/// </summary>
		internal float calculatedInvisibleDelayTime = UnityEngine.Random.Range(
			Settings.Instance.fagOfWarSettings.minInvisibleDelayTime,
			Settings.Instance.fagOfWarSettings.maxInvisibleDelayTime);
		private int prevZoneIndex = -1;
		/// <summary>
		/// -1 means no consumable is chosen. Otherwise this is an index into itemSettings.Items,
		/// and several branches cast that item's data to ConsumableItemData without checking.
		/// </summary>
		internal int chosenConsumable = -1;
		internal int pendingConsumable = -1;
		internal readonly AttributesContainer consumableAttributes = new AttributesContainer();
		/// <summary>
		/// Progress from 0 to 1 of the current timed weapon state, written by UpdateWeaponState. It
		/// starts at 1 so that a reader before the first update sees a finished state.
		/// </summary>
		private float weaponStateProgress = 1f;

		public int packetId = -1;
		public int MeleeWeaponId { get; private set; }
		public CharacterType CharacterType { get; private set; }

		/// <summary>
		/// Writes the primary weapon and both back bags directly and does not look at the invisible
		/// flags, unlike LoadWeapon and SetInvisibleFlag. Some callers assign the weaponVisible
		/// field instead, which changes no model until the next load or flag update.
		/// </summary>
		private bool WeaponVisible
		{
			set
			{
				weaponVisible = value;
				primaryWeapon.IsVisible = value;
				character.weaponBagOnBackLeft.gameObject.SetActive(value);
				character.weaponBagOnBackRight.gameObject.SetActive(value);
			}
		}

		internal int id { get; private set; }
		internal int peerId { get; private set; }

		/// <summary>
		/// Swaps the primary model and does nothing if the requested item is already loaded. The
		/// old model is hidden, unparented, made opaque and pushed back to the pool before a new
		/// one is popped and parented to the hand. Because of that check, per-frame callers such as
		/// Weapon and Melee cost nothing when the weapon is unchanged.
		/// </summary>
		private void LoadWeapon(int weaponId)
		{
			if (primaryWeapon != null && primaryWeapon.ItemId == weaponId) {
				return;
			}
			if (primaryWeapon != null) {
				primaryWeapon.gameObject.SetActive(false);
				primaryWeapon.transform.SetParent(null, false);
				TransparencyManager.MakeOpaque(primaryWeapon.materials);
				avatarManager.PushWeapon(primaryWeapon);
			}
			primaryWeapon = avatarManager.PopWeapon(weaponId);
			primaryWeapon.transform.SetParent(character.weapon, false);
			primaryWeapon.gameObject.SetActive(true);
			// Example: with invisible = Skill (4), the local avatar computes 4 & ~4 = 0 and shows
			// its weapon, while a remote avatar keeps 4 and hides it.
			int currentInvisible = isLocalAvatar ? invisible & ~(int)InvisibleFlags.Skill : invisible;
			primaryWeapon.IsVisible = weaponVisible && currentInvisible == 0;
			character.weaponBagOnBackLeft.gameObject.SetActive(primaryWeapon.IsVisible);
			character.weaponBagOnBackRight.gameObject.SetActive(primaryWeapon.IsVisible);
			// do not change weaponVisible here
			character.currentWeapon = primaryWeapon;
			// Pooled models come back opaque, so the current stealth fade is applied to the new
			// model again.
			if (isWeaponTransparent) {
				TransparencyManager.MakeTransparent(primaryWeapon.materials);
				TransparencyManager.SetOpacity(primaryWeapon.materials, lastWeaponOpacity);
			}
			// Recoil built up with the previous weapon does not carry over to the new one.
			recoilController.Reset();
		}
		/// <summary>
		/// Swaps the secondary model on every call, with no same-id check. It first parents the
		/// model to the hand like the primary, then moves it onto the back bag on the side opposite
		/// the primary, with that weapon's own back-bag offset and rotation.
		/// </summary>
		private void LoadSecondaryWeapon(int weaponId)
		{
			if (secondaryWeapon != null) {
				secondaryWeapon.transform.SetParent(null, false);
				TransparencyManager.MakeOpaque(secondaryWeapon.materials);
				secondaryWeapon.gameObject.SetActive(false);
				avatarManager.PushWeapon(secondaryWeapon);
			}
			secondaryWeapon = avatarManager.PopWeapon(weaponId);
			secondaryWeapon.gameObject.SetActive(true);
			secondaryWeapon.transform.SetParent(character.weapon, false);
			int currentInvisible = isLocalAvatar ? invisible & ~(int)InvisibleFlags.Skill : invisible;
			secondaryWeapon.IsVisible = weaponVisible && currentInvisible == 0;
			character.weaponBagOnBackLeft.gameObject.SetActive(secondaryWeapon.IsVisible);
			character.weaponBagOnBackRight.gameObject.SetActive(secondaryWeapon.IsVisible);
			character.secondaryWeapon = secondaryWeapon;
			// do not change weaponVisible here
			if (isWeaponTransparent) {
				TransparencyManager.MakeTransparent(secondaryWeapon.materials);
				TransparencyManager.SetOpacity(secondaryWeapon.materials, lastWeaponOpacity);
			}

			// When isPrimaryOnLeft is true the secondary goes on the right bag, and otherwise on
			// the left. SwitchLogic flips this flag on each switch.
			secondaryWeapon.transform.SetParent(character.isPrimaryOnLeft ? character.weaponBagOnBackRight : character.weaponBagOnBackLeft, false);
			secondaryWeapon.transform.localPosition = character.secondaryWeapon.backBagPositionOffset;
			secondaryWeapon.transform.localRotation = Quaternion.Euler(character.secondaryWeapon.backBagRotation);
		}
		/// <summary>
		/// Brings the loaded models in line with Equipment. It spawns a drone when the drone slot
		/// is filled and none exists yet. It then syncs the secondary model, and finally chooses
		/// the primary weapon, or the melee weapon when IsMeleeHit is set or no primary is
		/// equipped. It returns before any reload cancel, clip setup or sound if the chosen id
		/// equals lastWeaponId.
		/// </summary>
		internal void ResetWeapon(bool isSwitch = false)
		{
			if ((Equipment.PeekItem(EquipmentSlotType.Drone) >= 0) && (drone == null)) {
				GameObject localPrefab = Resources.Load<GameObject>("Prefabs/Drone");
				drone = UnityEngine.Object.Instantiate(localPrefab).GetComponent<Drone>();
				drone.transform.position = character.transform.position;
				drone.owner = character;
			}
			int itemId = -1;
			int baseItemId = -1;
			// While in melee mode, itemId stays -1, so the melee slot is chosen below and no clip
			// is set up.
			if (!IsMeleeHit) {
				itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			}
			if (itemId >= 0) {
				baseItemId = Settings.Instance.itemSettings.Items[itemId].baseItem;
			} else {
				itemId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			}
			int sItemId = Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
			// A secondary that was removed (id -1) is returned to the pool and cleared, and a
			// changed id loads the new model.
			if (lastSecondaryWeaponId != sItemId) {
				if (sItemId >= 0) {
					LoadSecondaryWeapon(sItemId);
				} else if (secondaryWeapon != null) {
					secondaryWeapon.transform.SetParent(null, false);
					TransparencyManager.MakeOpaque(secondaryWeapon.materials);
					secondaryWeapon.gameObject.SetActive(false);
					avatarManager.PushWeapon(secondaryWeapon);
					secondaryWeapon = null;
				}
			}
			lastSecondaryWeaponId = sItemId;
			// This return comes after the secondary sync, so a secondary change takes effect even
			// when the primary stays the same.
			if (lastWeaponId == itemId) {
				return;
			}
			// Since weapon is setup again (from scratch), cancel any ongoing reloading state.
			if (CurWeaponState == WeaponState.Reloading) {
				CancelReloadWeapon();
			}

			// A clip is filled to WeaponAmmoInClip only the first time a base ammo item is seen.
			// That happens when there is reserve ammo, when the avatar is a bot, or for any remote
			// non-bot avatar. A local player without reserve gets no entry, and Weapon() then
			// returns before firing.
			if ((baseItemId >= 0) && (!Clips.ContainsKey(baseItemId))) {
				if (Inventory.ContainsKey(baseItemId) && Inventory[baseItemId] > 0 || IsBot) {
					Clips[baseItemId] = (int)attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
				} else if (!isLocalAvatar && !IsBot) {
					Clips[baseItemId] = (int)attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
				}
			}

			nextShotTime = 0;
			currentShot = 0;
			if (lastWeaponId != itemId) {
				character.changeWeaponAudioSource.Play();
			}
			if (itemId < 0) {
				itemId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			}
			LoadWeapon(itemId);
			lastWeaponId = itemId;

			// Every item loaded here is cast to WeaponItemData. Setting NotReady lets
			// UpdateReadinessStatus raise it through Preparation to Ready on later frames, unless
			// the avatar is sprinting.
			var w = (WeaponItemData)Settings.Instance.itemSettings.Items[itemId].data;
			animator.SetWeaponType(w.weaponType);
			CurWeaponState = WeaponState.NotReady;
			animator.WeaponState = WeaponState.NotReady;
		}
		/// <summary>
		/// Refused while a consumable bullet launch is pending (NewLaunchAvailable false), so a
		/// launch cannot be interrupted by a switch.
		/// </summary>
		internal void SwitchWeapon()
		{
			if (!consumableBulletLauncher.NewLaunchAvailable) {
				return;
			}
			StartSwitch();
		}
		/// <summary>
		/// Stores the current id so that the Gush branch of Update can reload it with LoadWeapon
		/// when the gush ends.
		/// </summary>
		internal void SetGushWeapon()
		{
			weaponBeforeGush = lastWeaponId;
			LoadWeapon(avatarManager.gameManager.ItemManager.BarrageFireItemId);
		}
		/// <summary>
		/// Ids whose item is not a WeaponItemData are ignored, leaving MeleeWeaponId unchanged.
		/// Otherwise the melee animation number is set and the item is equipped into its slot.
		/// </summary>
		internal void SetMeleeWeapon(int id)
		{
			WeaponItemData weaponItemData = Settings.Instance.itemSettings.GetItem(id) as WeaponItemData;
			if (weaponItemData == null) {
				return;
			}
			MeleeWeaponId = id;
			animator.SetMeleeWeaponType(weaponItemData ? weaponItemData.meleeHitAnimNum : 0);
			Equipment.EquipItem(MeleeWeaponId);
		}
		/// <summary>
		/// Used for avatars whose weapon state comes over the network. Stealth noise is made only
		/// on the change into Reloading, not on every repeated Reloading value.
		/// </summary>
		internal void SetRemoteWeaponState(WeaponState currentRemoteWeaponteState)
		{
			if (lastRemoteWeaponState != currentRemoteWeaponteState && currentRemoteWeaponteState == WeaponState.Reloading &&
				InStealthMode) {
				avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
			}
			lastRemoteWeaponState = currentRemoteWeaponteState;
		}
		/// <summary>
		/// A reload starts only from Ready or NotReady, never in melee mode, and only with reserve
		/// ammo (CanReload). It costs the weapon's reload stealth points, makes noise in stealth,
		/// and enters Reloading. UpdateWeaponState times it and ApplyReload moves the rounds.
		/// </summary>
		internal void ReloadWeapon()
		{
			if (weaponState != WeaponState.Ready && weaponState != WeaponState.NotReady) {
				return;
			}
			if (IsMeleeHit) {
				return;
			}
			if (CanReload) {
				var itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
				var weapon = (WeaponItemData)Settings.Instance.itemSettings.GetItem(itemId);
				DecreaseStealthPoints(weapon.reloadStealthPointDecrease);
				if (InStealthMode) {
					avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
				}
				CurWeaponState = WeaponState.Reloading;
				if (primaryWeapon == null) {
					Debug.LogError("weapon is null");
					return;
				}
				primaryWeapon.PlayReloadingStart();
			}
		}
		/// <summary>
		/// Does nothing unless reloading. The extra 0.5 s on nextShotTime keeps the weapon from
		/// firing in the same moment the reload is dropped.
		/// </summary>
		internal void CancelReloadWeapon()
		{
			if (weaponState == WeaponState.Reloading) {
				if (isLocalAvatar) {
					primaryWeapon.PlayCancelReloading();
				}

				nextShotTime = Time.time + 0.5f;
				CurWeaponState = WeaponState.Ready;
			}
		}

		/// <summary>
		/// The local avatar notifies the game manager, and a remote avatar drops any consumable in
		/// use. The weaponVisible field is set directly, so the models only change on the next load
		/// or flag update. Movement is then blocked for setKneeStateTime.
		/// </summary>
		public void SetKneeState()
		{
			if (CurrentState == State.Knee) {
				return;
			}
			if (isLocalAvatar) {
				avatarManager.gameManager.LocalPlayerKnee();
			} else if (CurrentState == State.UsingConsumable) {
				StopUsingConsumable();
			}
			CurrentState = State.Knee;
			ConfigureAnimator();
			weaponVisible = false;
			CurWeaponType = WeaponType.Shoot;
			avatarStoppedTime = Time.time + Settings.Instance.kneeStateSettings.setKneeStateTime;
		}

		/// <summary>
		/// Ignored unless kneeling. Rising clears the KneeStateRegen buff and blocks movement for
		/// riseFromKneeTime so the stand-up animation can play.
		/// </summary>
		public void RiseFromKnees()
		{
			if (CurrentState != State.Knee)
				return;
			CurrentState = State.Foot;
			ConfigureAnimator();
			weaponVisible = true;
			avatarStoppedTime = Time.time + Settings.Instance.kneeStateSettings.riseFromKneeTime;
			buffs[(int)BuffType.KneeStateRegen].isActive = false;
		}

		/// <summary>
		/// Tests for Default-layer geometry in a flat 4 m by 4 m box (half extents 2, 0, 2) centred
		/// 0.3 m above the victim's feet. A free box means the weapon-specific finishing animation
		/// fits, and an occupied one falls back to the universal animation.
		/// </summary>
		private bool CheckHasPlaceForFinishing(AvatarController victim)
		{
			if (victim == null || victim.character == null)
				return false;

			LayerMask mask = LayerMask.GetMask("Default");
			Vector3 position = victim.character.transform.position + Vector3.up * .3f;
			Vector3 halfExtents = new Vector3(2.0f, 0, 2.0f);
			Quaternion rotation = Quaternion.Euler(Vector3.zero);

			bool haveSpaceForAnim = !Physics.CheckBox(position, halfExtents, rotation, mask);
			return haveSpaceForAnim;
		}

		/// <summary>
		/// Starts a finishing move as the killer. It picks the primary weapon (or the melee weapon)
		/// for the animation type and gets the start pose from the animation parameters. It then
		/// walks there with the NavMeshAgent, turns off collision with the victim, and puts the
		/// victim into Finishing through PrepareFinishingVictim. The Finishing branch of Update
		/// drives the rest.
		/// </summary>
		public void FinishingKiller(AvatarController opponent)
		{
			if (opponent == null || opponent.character == null) {
				Debug.LogError("Finishing opponent == null");
				return;
			}
			if (opponent.character == null) {
				Debug.LogError("Finishing opponent.character == null");
				return;
			}

			var weaponID = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			if (weaponID < 0) {
				weaponID = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			}

			var weapon = Settings.Instance.itemSettings.GetItem(weaponID) as WeaponItemData;

			if (weapon == null) {
				Debug.LogError("Weapon = null, id: " + weaponID);
			}
			FinishingAnimWeapon weaponType = weapon.finishingWeaponType;

			finishingStateInfo.inited = true;
			finishingStateInfo.isKiller = true;
			finishingStateInfo.isTargetPosition = false;
			finishingStateInfo.opponent = opponent;
			finishingStateInfo.weaponType = weaponType;
			finishingStateInfo.animStarted = false;
			finishingStateInfo.universalAnim = !CheckHasPlaceForFinishing(opponent);

			var finishingParams = finishingStateInfo.universalAnim
				? Settings.Instance.finishingAnimParams.GetUniversalAnimParams(0)
				: Settings.Instance.finishingAnimParams.GetParams(CharacterType, weaponType, 0);

			finishingParams.GetStartPosition(character.transform, opponent.character.transform,
				out finishingStateInfo.targetPosition, out finishingStateInfo.targetRotation);
			finishingStateInfo.cameraAngle = finishingParams.cameraAngle;
			finishingStateInfo.animLength = finishingParams.animLength;

			// Agent acceleration is five times the current speed. For example, a speed of 4 gives
			// an acceleration of 20, so the agent reaches full speed in about 0.2 s.
			navMeshAgent.enabled = true;
			navMeshAgent.speed =  GetModifiedVelocityAttribute();
			navMeshAgent.acceleration = navMeshAgent.speed * 5f;
			navMeshAgent.SetDestination(finishingStateInfo.targetPosition);

			Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, true);

			opponent.PrepareFinishingVictim(this, weaponType);
			CurrentState = State.Finishing;
		}

		/// <summary>
		/// The victim's half of a finishing move. It runs the same space check on itself, so both
		/// sides pick the same animation set unless the geometry changes in between.
		/// isTargetPosition is true so the victim does not walk, inited stays false until
		/// PlayFinishingDeath, and updatePosition false keeps the agent from moving its transform.
		/// </summary>
		public void PrepareFinishingVictim(AvatarController killer, FinishingAnimWeapon weaponType)
		{
			bool haveSpaceForAnim = CheckHasPlaceForFinishing(this);
			var finishingParams = haveSpaceForAnim
				? Settings.Instance.finishingAnimParams.GetParams(killer.CharacterType, weaponType, 0)
				: Settings.Instance.finishingAnimParams.GetUniversalAnimParams(0);

			finishingStateInfo.inited = false;
			finishingStateInfo.isKiller = false;
			finishingStateInfo.isTargetPosition = true;
			finishingStateInfo.weaponType = weaponType;
			finishingStateInfo.animStarted = false;
			finishingStateInfo.opponent = killer;
			finishingStateInfo.universalAnim = !haveSpaceForAnim;
			finishingStateInfo.animLength = finishingParams.animLength;

			Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, true);

			navMeshAgent.enabled = finishingParams.collisionEnabled;
			navMeshAgent.updatePosition = false;
			CurrentState = State.Finishing;
		}

		/// <summary>
		/// Called by the killer's Update at the moment its own animation starts. CorrectInfoBySpeed
		/// shortens animLength, and the finish time is then taken from the shortened length. For
		/// example, a length of 3 s at speed 1.5 finishes 2 s from now.
		/// </summary>
		public void PlayFinishingDeath(CharacterType killerType, FinishingAnimWeapon killerWeapon, float speed)
		{
			finishingStateInfo.CorrectInfoBySpeed(speed);
			finishingStateInfo.animFinishTime = Time.time + finishingStateInfo.animLength;
			animator.PlayFinishAnim(false, killerType, killerWeapon, speed, finishingStateInfo.universalAnim);
			finishingStateInfo.inited = true;
			finishingStateInfo.animStarted = true;
		}

		/// <summary>
		/// Ends a finishing move early. It returns to Knee while the knee regen buff is active and
		/// to Foot otherwise, turns collision with the opponent back on, reloads the real weapon on
		/// the killer side, and resets the shared info.
		/// </summary>
		internal void CancelFinishing()
		{
			if (currentState != State.Finishing || character == null)
				return;

			animator.ApplyRootMotion = false;
			CurrentState = HasKneeStateBuff ? State.Knee : State.Foot;
			WishDirection = character.transform.forward;
			CanFinishEnemy = null;
			WeaponVisible = true;
			if (finishingStateInfo.opponent != null && finishingStateInfo.opponent.characterController != null) {
				Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, false);
			}
			if (finishingStateInfo.isKiller) {
				LoadCurrentWeapon();
			}
			navMeshAgent.updatePosition = true;
			finishingStateInfo = new FinishingStateInfo();
		}

		/// <summary>
		/// Returns the id it loaded, which is the melee weapon in melee mode or with no primary
		/// equipped, and the primary otherwise.
		/// </summary>
		private int LoadCurrentWeapon()
		{
			int itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int meleeId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			if (IsMeleeHit || itemId < 0) {
				LoadWeapon(meleeId);
				return meleeId;
			}
			LoadWeapon(itemId);
			return itemId;
		}

		/// <summary>
		/// Resets per-life state for a fresh spawn: Foot state, empty zone counters and invisible
		/// zone ids, the current yaw as the baseline for rotation noise, and a new random delay
		/// before bush effects.
		/// </summary>
		public void OnSpawn()
		{
			CurrentState = State.Foot;
			ResetZonesInfluence();
			stealthAvatarZoneInvisibleIds.Clear(false);
			character.transform.gameObject.SetActive(true);
			lastRotation = character.transform.rotation.eulerAngles.y;
			delayBeforeRandomBushEffect = UnityEngine.Random.Range(Settings.Instance.stealthSettings.minRandomBushEffectTime,
				Settings.Instance.stealthSettings.maxRandomBushEffectTime);
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this reads as: no launch pending, and either on
		/// foot or stunned with a consumable marked IgnoreStun.
		/// </summary>
		internal bool GetCanUseConsumable(ConsumableItemData consumable)
		{
			return consumableBulletLauncher.NewLaunchAvailable &&
				(CurrentState == State.Foot || CurrentState == State.Stunned && consumable.IgnoreStun);
		}

		/// <summary>
		/// Materials are restored to opaque before the character is destroyed. The ragdoll, if one
		/// was created, is destroyed separately because it is its own root object.
		/// </summary>
		internal void Destroy()
		{
			MakeCharacterOpaque();
			isWeaponTransparent = false;
			UnityEngine.Object.Destroy(character.gameObject);
			if (ragdoll != null) {
				UnityEngine.Object.Destroy(ragdoll.rootTransform.gameObject);
			}
		}

		/// <summary>
		/// finishingDone is true for a finishing victim whose death animation has run to the end.
		/// That case skips the death sound and the corpse, leaving the finished pose in place. A
		/// second call, or a call while the character is inactive, returns early, so repeated death
		/// messages do nothing.
		/// </summary>
		public void OnDeath(Vector3 impulse)
		{
			bool finishingDone = finishingStateInfo.inited && !finishingStateInfo.isKiller &&
			                     Time.time >= finishingStateInfo.animFinishTime;
			bool playDeathSound = !finishingDone;

			if (!character.gameObject.activeSelf || currentState == State.Dead)
				return;

			health = 0;

			// LeaveFromVehicle throws unless the state is InVehicle, so it has to run before the
			// state becomes Dead.
			if (CurrentState == State.InVehicle) {
				LeaveFromVehicle();
			}
			CurrentState = State.Dead;

			// With the controller and both hit colliders off, shots and movement no longer affect
			// the dead body.
			characterController.enabled = false;
			character.transform.Find("HitCollider").gameObject.SetActive(false);
			character.transform.Find("HitColliderKnee").gameObject.SetActive(false);

			if (playDeathSound) {
				if (!isLocalAvatar) {
					avatarManager.gameManager.GameAudioManager.PlayEnemyDeathSound(character.transform.position, CharacterType);
				} else {
					avatarManager.gameManager.GameAudioManager.PlayLocalPlayerDeathSound(CharacterType);
				}
			}
			// Unscaled time, so DeathTime is not affected by Time.timeScale.
			DeathTime = Time.unscaledTime;

			if (drone != null) {
				UnityEngine.Object.Destroy(drone.gameObject);
				drone = null;
			}

			if (!finishingDone) {
				// The ragdoll replaces the animated body. The animator is stopped and the zone
				// counters are cleared because the hidden character no longer counts as standing
				// in any zone.
				if (TryCreateCorpse(impulse)) {
					MakeCharacterOpaque();
					isWeaponTransparent = false;
					animator.Enabled = false;
					ResetZonesInfluence();
				} else {
					animator.SetDeathState();
				}
			}
		}

		/// <summary>
		/// Builds a ragdoll with the same skin, copies the current pose onto it bone by bone, hides
		/// the animated character, and shows the ragdoll raised 0.1 m. An impulse is applied to the
		/// spine body only when its magnitude is above 1, so small hits leave the ragdoll to fall
		/// under gravity.
		/// </summary>
		public bool TryCreateCorpse(Vector3 impulse)
		{
			ragdoll = InstantiateNewRagdoll();
			CopyObjTransformParams(character.transform, ragdoll.rootTransform);

			character.gameObject.SetActive(false);
			ragdoll.rootTransform.position += new Vector3(0, .1f, 0);
			ragdoll.rootTransform.gameObject.SetActive(true);

			if (impulse.magnitude > 1.0f)
				ragdoll.impulseTargetRigidbody.AddForce(impulse, ForceMode.Impulse);

			return true;
		}

		public void ForceSetLookDirection(Vector3 direction)
		{
			LookDirection = direction;
		}

		/// <summary>
		/// Equips passives and corresponding buffs
		/// </summary>
		internal void InitPassives(int passiveHash)
		{
			// Rebuilds the passive list from a packed hash. Up to four item ids are stored one per
			// byte, each plus 1, so a zero byte means an empty slot. Example: 0x0305 gives byte 0
			// = 5, which is item 4, and byte 1 = 3, which is item 2. Bytes 2 and 3 are 0, become
			// -1 and are skipped.
			this.passiveSkills.Clear();
			this.Modifiers.Clear();

			for (int i = 0; i < 4; ++i) {
				int itemId = ((passiveHash >> (i << 3)) & 0xFF) - 1;
				if (itemId >= 0) {
					passiveSkills.Add(itemId);
					Inventory[itemId] = 1;
				}
			}

			// Modifiers were cleared above and are rebuilt from Inventory, which now includes the
			// passives. Attributes are then recomputed from scratch.
			RefreshItemModifiers();
			CalculateAttributes();
			this.passiveHash = passiveHash;
		}

		/// <summary>
		/// Maps elapsed time to a two-phase effect using value = elapsed / delay * 2. The first
		/// half turns the materials gray and the second half fades them out. Example with a delay
		/// of 2 s and 1.5 s elapsed: value is 1.5, gray is 1, and _Opacity becomes 1 - 0.5 = 0.5.
		/// </summary>
		internal void UpdateInvisibleEffect(float elapsedTime)
		{
			float value = elapsedTime / calculatedInvisibleDelayTime * 2;
			float grayFactor = Mathf.Min(value, 1);
			float opacity = Mathf.Max(value - 1, 0);

			foreach (var material in character.materials) {
				material.SetFloat("_GrayFactor", grayFactor);
				material.SetFloat("_Opacity", 1 - opacity);
			}
			if (primaryWeapon != null) {
				foreach (var material in primaryWeapon.materials) {
					material.SetFloat("_GrayFactor", grayFactor);
					material.SetFloat("_Opacity", 1 - opacity);
				}
			}
			if (secondaryWeapon != null) {
				foreach (var material in secondaryWeapon.materials) {
					material.SetFloat("_GrayFactor", grayFactor);
					material.SetFloat("_Opacity", 1 - opacity);
				}
			}
		}

		/// <summary>
		/// Sets or clears one bit, then updates model visibility. Despite its name, isInvisible is
		/// true when no counted bit is set. The primary weapon shows only if that holds and, for
		/// the melee weapon, only while its swing cooldown is running. Renderers and buff particles
		/// change only when the mask actually changed, and remote avatars also clear their live
		/// particles.
		/// </summary>
		internal void SetInvisibleFlag(InvisibleFlags flag, bool enabled)
		{
			int lastInvisible = invisible;
			if (enabled) {
				invisible = (invisible | (int)flag);
			} else {
				invisible = (invisible & ~(int)flag);
			}
			int currentInvisible = isLocalAvatar ? invisible & ~(int)InvisibleFlags.Skill : invisible;
			bool isInvisible = currentInvisible == 0;
			primaryWeapon.IsVisible = weaponVisible && isInvisible && (Time.time < nextShotTime || primaryWeapon.ItemId != MeleeWeaponId);
			if (secondaryWeapon != null) {
				secondaryWeapon.IsVisible = weaponVisible && isInvisible;
			}

			character.weaponBagOnBackLeft.gameObject.SetActive(primaryWeapon.IsVisible);
			character.weaponBagOnBackRight.gameObject.SetActive(primaryWeapon.IsVisible);

			if (lastInvisible != invisible) {
				foreach (var renderer in renderers) {
					renderer.enabled = isInvisible;
				}
				if (isInvisible) {
					EnableBuffEffects();
				} else {
					DisableBuffEffects(!isLocalAvatar);
				}
			}
		}
		
		/// <summary>
		/// Assigning the current value does nothing, so lastState only records real transitions.
		/// Entering Finishing restarts its timer. Update's stun branch writes currentState directly
		/// to go back to lastState without touching lastState.
		/// </summary>
		internal State CurrentState
		{
			get => currentState;
			private set
			{
				if (currentState == value)
				{
					return;
				}
				if (currentState != State.Finishing && value == State.Finishing) {
					finishingStateInfo.stateTime = 0;
				}
				lastState = currentState;
				currentState = value;
			}
		}
		private WeaponType weaponType = WeaponType.Shoot;
		/// <summary>
		/// Switching to Consumable outside the UsingConsumable state drops the weapon to NotReady
		/// when the chosen consumable has resetWeaponState. chosenConsumable must therefore be a
		/// valid item index at that point.
		/// </summary>
		internal WeaponType CurWeaponType
		{
			get => weaponType;
			set
			{
				if (value == WeaponType.Consumable && CurrentState != State.UsingConsumable && ((ConsumableItemData)Settings.Instance.itemSettings.Items[chosenConsumable].data).resetWeaponState)
				{
					CurWeaponState = WeaponState.NotReady;
				}
				weaponType = value;
			}
		}

		/// <summary>
		/// Height above the feet used to place the visibility checker. It is 1.75 standing, 1.15
		/// crouched, 1.4 in a vehicle, and the centre bone's local height in any other state.
		/// </summary>
		internal float EyeHeight
		{
			get
			{
				if (CurrentState == State.Foot) {
					if (FootState == FootState.Normal) {
						return 1.75f;
					}
					return 1.15f;
				}
				if (CurrentState == State.InVehicle) {
					return 1.4f;
				}
				return character.center.localPosition.y;
			}
		}

		/// <summary>
		/// Rebuilds Modifiers from Inventory. Each inventory item whose data is an ItemModifier is
		/// matched by name to the item named in its skill field, and stored under that item's index
		/// with its own id kept in modifier.item. Only the first name match counts. Dictionary.Add
		/// throws if two inventory modifiers name the same skill.
		/// </summary>
		private void RefreshItemModifiers()
		{
			Modifiers.Clear();
			foreach (var inventoryItem in Inventory) {
				var modifier = Settings.Instance.itemSettings.Items[inventoryItem.Key].data as ItemModifier;
				if (modifier == null) continue;

				for (int i = 0; i < Settings.Instance.itemSettings.Items.Length; ++i) {
					if (Settings.Instance.itemSettings.Items[i].data.name == modifier.skill) {
						modifier.item = inventoryItem.Key;
						Modifiers.Add(i, modifier);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Particles are played only for buffs whose inactiveTime is 0, which are the buffs
		/// currently active.
		/// </summary>
		private void EnableBuffEffects()
		{
			if (currentState == State.Dead) {
				return;
			}
			for (int i = 0; i < buffEffects.Length; i++) {
				if (buffEffects[i].particleSystems != null && buffs[i].inactiveTime == 0) {
					for (int j = 0; j < buffEffects[i].particleSystems.Length; j++) {
						buffEffects[i].particleSystems[j].Play();
					}
				}
			}
		}

		/// <summary>
		/// With clear set, live particles are removed at once rather than left to finish their
		/// lifetime.
		/// </summary>
		private void DisableBuffEffects(bool clear)
		{
			ParticleSystemStopBehavior behavior = clear ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting;
			for (int i = 0; i < buffEffects.Length; i++) {
				if (buffEffects[i].particleSystems != null) {
					for (int j = 0; j < buffEffects[i].particleSystems.Length; j++) {
						buffEffects[i].particleSystems[j].Stop(false, behavior);
					}
				}
			}
		}
		/// <summary>
		/// Modifiers are keyed by base item, so variants of one item share a modifier. A negative
		/// id returns false with a null modifier.
		/// </summary>
		public bool GetItemModifier(int itemId, out ItemModifier itemModifier)
		{
			if (itemId < 0) {
				itemModifier = null;
				return false;
			}
			int baseItemId = Settings.Instance.itemSettings.Items[itemId].baseItem;
			return Modifiers.TryGetValue(baseItemId, out itemModifier);
		}

		/// <summary>
		/// Current top speed. It is 0 while movement is blocked, while stunned, or while a
		/// consumable launch is pending. Otherwise the speed is reduced by excess weight, then
		/// scaled by kneeling, or by a weapon readiness penalty in any state except Finishing, and
		/// finally by 0.7 while aiming.
		/// </summary>
		internal float GetModifiedVelocityAttribute()
		{
			if (avatarStoppedTime > Time.time || buffs[(int)BuffType.Stun].isActive || !consumableBulletLauncher.NewLaunchAvailable) {
				return 0f;
			}

			float strength = attributes.GetCalculatedValue(AttributeType.Strength);
			float weight = attributes.GetCalculatedValue(AttributeType.Weight);
			float velocity = attributes.GetCalculatedValue(AttributeType.PlayerVelocity);

			// 0.1f * 0.1 is percent value of how much each point of difference between strength and weight impact on movement speed.
			float diffModifier = Mathf.Clamp((strength - weight) * 0.01f * velocity, -velocity, 0f);
			// Example: velocity 5, strength 10, weight 30 gives (10 - 30) * 0.01 * 5 = -1, so
			// speed is 4. The clamp to [-velocity, 0] means surplus strength gives no bonus and
			// speed never goes below 0.
			velocity += diffModifier;

			if (CurrentState == State.Knee) {
				velocity *= Settings.Instance.kneeStateSettings.kneeStateMovementSpeed;
			} else if (CurrentState != State.Finishing) {
				// NotReady is the only WeaponState missing from the cases, so a lowered weapon
				// carries no penalty. Example: at speed 4 with a Ready weapon and
				// DecelerationInReadiness 0.1, the speed becomes 3.6, and aiming takes it to 2.52.
				float velocityWeaponPenalty = 0f;
				switch (weaponState) {
				case WeaponState.Reloading:
				case WeaponState.Preparation:
				case WeaponState.Disarmament:
				case WeaponState.Ready:
				case WeaponState.SwitchDisarment:
				case WeaponState.SwitchPreparation:
					velocityWeaponPenalty = velocity * attributes.GetCalculatedValue(AttributeType.DecelerationInReadiness);
					break;
				}
				velocity -= velocityWeaponPenalty;
			}
			if (inAim) {
				velocity *= 0.7f; // 30% slowdown
			}
			return velocity;
		}

		/// <summary>
		/// Speed is smoothed in two stages. NetworkVelocity moves toward input times speed, and
		/// Velocity moves toward NetworkVelocity, each by a factor of deltaTime * 10 (about 0.17
		/// per frame at 60 fps). While using a consumable or stunned the target is zero, so
		/// movement eases to a stop rather than halting.
		/// </summary>
		internal void CalculateVelocityByInput(Vector3 input, bool sprint)
		{
			var networkVelocity = Vector3.zero;
			if (CurrentState != State.UsingConsumable && CurrentState != State.Stunned) {
				float velocity = GetModifiedVelocityAttribute();
				networkVelocity = input * velocity;
				animator.MaxVelocity = velocity;
			}

			NetworkVelocity = Vector3.Lerp(NetworkVelocity, networkVelocity,
				Time.deltaTime * 10f);
			Velocity = Vector3.Lerp(Velocity, NetworkVelocity, Time.deltaTime * 10f);
			IsSprint = sprint;
		}

		internal bool HasRangeWeapon =>
			Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) > -1 ||
			Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) > -1;

		/// <summary>
		/// True while a launch is pending, or when either weapon slot has rounds by GetHasAmmo's
		/// test.
		/// </summary>
		internal bool HasAmmo => !consumableBulletLauncher.NewLaunchAvailable ||
			GetHasAmmo(Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon)) ||
			GetHasAmmo(Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon));

		/// <summary>
		/// Resolves the base ammo item. It counts as ammo if the clip holds rounds or the reserve
		/// holds more than one. An empty slot (-1) or an item with no base item returns false.
		/// </summary>
		private bool GetHasAmmo(int weaponId)
		{
			if (weaponId < 0) {
				return false;
			}
			int itemId = Settings.Instance.itemSettings.Items[weaponId].baseItem;
			return (itemId > -1) && ((Clips.ContainsKey(itemId) && Clips[itemId] > 0) ||
				(Inventory.ContainsKey(itemId) && Inventory[itemId] > 1));
		}

		/// <summary>
		/// Crouch is forced while a pending launch belongs to a weapon flagged CrounchOnShooting.
		/// Otherwise the avatar crouches only when holding Seat or standing inside any stealth
		/// zone, while not kneeling and not sprinting. Example: inside a bush and walking gives
		/// Crouch, and sprinting there gives Normal.
		/// </summary>
		internal FootState FootState
		{
			get
			{
				var needToCrouch = false;
				// Check weapon for crunched shooting
				if (!consumableBulletLauncher.NewLaunchAvailable) {
					var itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
					var data = Settings.Instance.itemSettings.GetItem(itemId) as WeaponItemData;
					needToCrouch = data != null && data.CrounchOnShooting;
				}

				if (needToCrouch) {
					return FootState.Crouch;
				}

				if ((((Buttons & Buttons.Seat) == 0) && (stealthAvatarZoneInfluence == 0)) ||
					(CurrentState == State.Knee) || IsSprint) {
					return FootState.Normal;
				}

				return FootState.Crouch;
			}
		}

		/// <summary>
		/// Clips are keyed by the base ammo item. With no primary equipped the answer is false.
		/// </summary>
		internal bool HasBulletsInClip
		{
			get {
				int itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
				if (itemId < 0) {
					return false;
				}
				int baseItemId = Settings.Instance.itemSettings.Items[itemId].baseItem;
				return Clips.ContainsKey(baseItemId) && Clips[baseItemId] > 0;
			}
		}

		/// <summary>
		/// Indexes Items with the primary id directly, so a primary must be equipped. ReloadWeapon
		/// reaches this only after its melee check.
		/// </summary>
		internal bool CanReload
		{
			get
			{
				int itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
				int baseItemId = Settings.Instance.itemSettings.Items[itemId].baseItem;
				return Inventory.ContainsKey(baseItemId) && Inventory[baseItemId] > 0;
			}
		}

		/// <summary>
		/// Hidden requires both being inside a hiding zone and having filled stealth points, not
		/// just standing in a bush.
		/// </summary>
		internal bool Hidden => stealthAvatarZoneInvisibleIds.Count > 0 && InStealthMode;
		/// <summary>
		/// Only a real change updates the animator and restarts the state timer, so setting the
		/// same state each frame does not hold its progress at 0.
		/// </summary>
		public WeaponState CurWeaponState
		{
			get => weaponState;
			set
			{
				if (value != weaponState)
				{
					animator.WeaponState = value;
					weaponState = value;
					timeSinceWeaponStateStart = 0;
				}
			}
		}
		/// <summary>
		/// Outside Reloading this is the raw state progress. During a reload it projects the clip
		/// fill: (rounds - rounds % amount + progress * amount) / clipSize. Example: clip size 5,
		/// one round per step, 2 loaded, 40% through the step gives (2 - 0 + 0.4) / 5 = 0.48. The
		/// clip lookup uses the primary item id, and 1 is returned when that key is absent.
		/// </summary>
		public float WeaponStateProgress
		{
			get
			{
				if (weaponState != WeaponState.Reloading) {
					return weaponStateProgress;
				}
				int itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
				if (!Clips.ContainsKey(itemId)) {
					return 1f;
				}

				int clip = (int) attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
				int amount = (int) attributes.GetCalculatedValue(AttributeType.ReloadAmmoAmount);
				float perClip = (clip == 0) ? 1f : 1f / clip;

				int mod = Clips[itemId] % amount;
				return (Clips[itemId] - mod + weaponStateProgress * amount) * perClip;
			}
		}
		/// <summary>
		/// Move, ParachuteMove and the parachute landing code only move the CharacterController or
		/// test landing when this is set.
		/// </summary>
		public bool IsEnabledLocalTransformSimulation
		{
			get { return isEnabledLocalTransformSimulation; }
			set
			{
				if (isEnabledLocalTransformSimulation == value) {
					return;
				}

				isEnabledLocalTransformSimulation = value;
			}
		}
		public bool IsBot { get; set; }

		internal int VehicleId { get; private set; }
		internal int VehicleSeatId { get; private set; }
		internal float Protection => attributes.GetCalculatedValue(AttributeType.Protection);

		/// <summary>
		/// Compares the normalized wish direction with LookDirection by the sum of their absolute
		/// component differences. Example: wish (1, 0, 0) and look (0.95, 0, 0.05) sum to 0.1,
		/// which is not above 0.1, so this is true.
		/// </summary>
		internal bool IsDirectedToTarget
		{
			get
			{
				const float allowedDelta = .1f;

				Vector3 direction = WishDirection.normalized - LookDirection;
				direction.x = Mathf.Abs(direction.x);
				direction.y = Mathf.Abs(direction.y);
				direction.z = Mathf.Abs(direction.z);

				if (direction.x + direction.y + direction.z > allowedDelta)
					return false;

				return true;
			}
		}
		public bool IsMeleeHit { get; private set; }
		public float DeathTime { get; private set; }
		public bool IsSprint { get; private set; }
		public float CrouchProgress { get; private set; }

		internal float DistanceTraveled { get; private set; } = 0;


		/// <summary>
		/// Creates the 16 buff slots and 5 empty local buff slots (indexed by LocalBuffType), then
		/// the character from a prefab named after the CharacterType, kept inactive until
		/// Initialize. updateRotation is off so the NavMeshAgent never turns the body, and rotation
		/// comes from Look and the finishing code.
		/// </summary>
		internal AvatarController(AvatarManager avatarManager, CharacterType characterType)
		{
			this.prevState = CurrentState;
			for (int i = 0; i < 16; ++i) {
				buffs.Add(new BuffInfo { buffType = (BuffType)i });
			}
			for (int i = 0; i < 5; ++i) {
				LocalBuffs.Add(null);
			}

			CharacterType = characterType;

			character = UnityEngine.Object.Instantiate(Resources.Load<Character>("Prefabs/Characters/" + characterType), Vector3.zero, Quaternion.identity);
			character.gameObject.SetActive(false);

			character.transform.Find("HitCollider").gameObject.SetActive(true);
			character.transform.Find("HitColliderKnee").gameObject.SetActive(false);
			laserHitColliderObj = character.transform.Find("LaserHitCollider").gameObject;

			character.avatar = this;
			navMeshAgent = character.GetComponent<NavMeshAgent>();
			navMeshAgent.updateRotation = false;

			visibleBehaviour = UnityEngine.Object.Instantiate(Resources.Load<VisibleBehaviour>("Prefabs/CharacterVisibilityChecker"), Vector3.zero,
				Quaternion.identity);

			if (Settings.Instance.playerSettings.showDebugCircles) {
				autoAimSphere = UnityEngine.Object.Instantiate(Resources.Load<Transform>("AutoAimSphere"),
					character.transform);
				autoShootSphere = UnityEngine.Object.Instantiate(Resources.Load<Transform>("AutoShootSphere"),
					character.transform);
			}
			this.avatarManager = avatarManager;
			characterController = character.GetComponent<CharacterController>();
			animator = character.GetComponent<CharacterAnimatorFacade>();
			renderers = character.GetComponentsInChildren<Renderer>();
			TurnSpeed = Settings.Instance.playerSettings.turnSpeed;
			character.EffectManager = avatarManager.gameManager.EffectManager;

			// MeleeWeaponId still has its default of 0 here, so item 0 is loaded now and
			// Initialize sets the real melee weapon later.
			lastWeaponId = MeleeWeaponId;
			LoadWeapon(MeleeWeaponId);

			stealthZoneInvisibleEnterAudioSource =
				UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/Game/Environment/StealthZone/Invisible/Enter"),
					character.transform).GetComponent<AudioSource>();
			stealthZoneInvisibleEnterAudioSource.transform.localPosition = Vector3.zero;

			stealthZoneInvisibleExitAudioSource =
				UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/Game/Environment/StealthZone/Invisible/Exit"),
					character.transform).GetComponent<AudioSource>();
			stealthZoneInvisibleExitAudioSource.transform.localPosition = Vector3.zero;

			stealthZoneNonInvisibleEnterAudioSource =
				UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/Game/Environment/StealthZone/NonInvisible/Enter"),
					character.transform).GetComponent<AudioSource>();
			stealthZoneNonInvisibleEnterAudioSource.transform.localPosition = Vector3.zero;

			lastFootprintPos = character.transform.position;

			// id is still 0 at this point, and Initialize sets OwnerAvatarId once the real id is
			// known.
			consumableBulletLauncher = new ConsumableBulletsLauncher(avatarManager.gameManager.grenadeManager, id);

			shadow = character.transform.Find("Quad").gameObject;
		}

		/// <summary>
		/// The first call requests a new skinned mesh and later calls replace it through the same
		/// operation handle. The name is kept for the ragdoll, which is built with the same skin.
		/// </summary>
		internal void SetSkin(string name)
		{
			skinName = name;
			if (skinCreateOperation == null) {
				skinCreateOperation = CharacterSkinnedMeshCreator.RequestCreate(character.transform, name, false);
			} else {
				CharacterSkinnedMeshCreator.RequestReplace(skinCreateOperation, name, false);
			}
		}

		internal void Initialize(int avatarId, int peerId, SkillSet activeSkills, SkillSet passiveSkills,
			SpecializationLevelStats stats)
		{
			// stats[0], stats[1] and stats[2] are max health, max armor and speed. With no stats
			// they are 0, which CalculateAttributes treats as keeping the class defaults.
			if (stats != null) {
				SpecMaxHealth = stats.stats[0];
				SpecMaxArmor = stats.stats[1];
				SpecSpeed = stats.stats[2];
			} else {
				SpecMaxHealth = 0f;
				SpecMaxArmor = 0f;
				SpecSpeed = 0f;
			}
			
			var playerInfo = avatarManager.gameManager.GetClient(peerId); 
			string skin = playerInfo.skin;
			
			MeleeWeaponId = playerInfo.meleeWeaponId;
			// -1 means no melee weapon was chosen for the player, so the item manager's knife is
			// used.
			if (MeleeWeaponId == -1) {
				MeleeWeaponId = avatarManager.gameManager.ItemManager.knifeItemId;
			}
			
			SetMeleeWeapon(MeleeWeaponId);
			
			// Only the four listed types get a default skin, and any other type keeps an empty
			// name.
			if (string.IsNullOrEmpty(skin)) {
				switch (CharacterType) {
				case CharacterType.Bandit:
					skin = "BaseBandit";
					break;
				case CharacterType.BigGuy:
					skin = "BaseBigGuySkin";
					break;
				case CharacterType.Scout:
					skin = "BaseScoutSkin";
					break;
				case CharacterType.SpecialForce:
					skin = "BaseSpecialForceSkin";
					break;
				}
			}

			LookDirection = character.transform.forward;
			WishDirection = character.transform.forward;

			character.gameObject.SetActive(true);

			SetSkin(skin);
			character.name = "Player ID: " + avatarId;
			id = avatarId;
			consumableBulletLauncher.OwnerAvatarId = id;
			this.peerId = peerId;

			if (passiveSkills != null) {
				for (int i = 0; i < passiveSkills.SlotsCount; ++i) {
					var skill = passiveSkills.GetSkill(i);
					if (skill != null && skill.itemId >= 0) {
						ItemData item = Settings.Instance.itemSettings.GetItem(skill.itemId);
						if (skill.type != SkillType.Passive) {
							Debug.LogWarning("Not passive skill in passive skill set!");
							continue;
						}
						var passiveSkill = item as PassiveSkill;
						if (passiveSkill == null) {
							Debug.LogWarning("Can't cast itemData to passive skill data!");
							continue;
						}

						// Health-dependent passives make the Health setter recompute attributes
						// when health crosses a tenth of max health.
						healthDependentAttributes |= passiveSkill.condition == PassiveSkill.Condition.HealthDecreasedBy10Percent;
						healthDependentAttributes |= passiveSkill.condition == PassiveSkill.Condition.HealthDecreasedBy70Percent;

						this.passiveSkills.Add(skill.itemId);

						// Local buff slots are indexed by the skill's localBuffType, and a value
						// of 0 means the skill has no local buff. Example for maxCount: a
						// buffMaxAmount of 30 with a buffAmount of 10 allows 3 stacks.
						int i1 = (int)passiveSkill.localBuffType;
						if (i1 > 0) {
							LocalBuffInfo info = new LocalBuffInfo {
								buffType = (LocalBuffType)i,
								activeTimer = 0,
								cooldownTimer = 0,
								count = 0,
								cooldown = passiveSkill.Cooldown,
								activeTime = passiveSkill.buffPeriod * passiveSkill.buffTicks,
								amount = item.buffAmount,
								maxCount = Mathf.FloorToInt(item.buffMaxAmount / item.buffAmount),
								itemId = skill.itemId
							};
							LocalBuffs[i1] = info;
						}

						// A count of 1 lets RefreshItemModifiers and GetCanPickUp see the passive
						// as owned.
						Inventory[skill.itemId] = 1;
					}
				}
			}

			if (activeSkills != null) {
				for (int i = 0; i < activeSkills.SlotsCount; ++i) {
					var skill = activeSkills.GetSkill(i);
					if (skill.type != SkillType.Active) {
						Debug.LogWarning("Not active skill in active skill set!");
						continue;
					}
					ItemData item = Settings.Instance.itemSettings.GetItem(skill.itemId);

					if (item != null) {
						// Drone skills are equipped so ResetWeapon spawns the drone. Other active
						// skills are only marked as owned.
						if (item.slot == SlotType.Drone) {
							Equipment.EquipItem(skill.itemId);
						}
						Inventory[skill.itemId] = 1;
					}
					// A Sprint skill sets how long full stamina lasts (period times ticks) for the
					// local stamina drain in Update.
					if (skill.itemData.name.StartsWith("Sprint")) {
						sprintBakedValue = skill.itemData.buffAmount;
						sprintBakedTime = skill.itemData.buffPeriod * skill.itemData.buffTicks;
					}
				}
			}

			// Class starting items: SpecialForce gets a grenade and Scout a medkit.
			switch (CharacterType) {
			case CharacterType.SpecialForce:
				Inventory[avatarManager.gameManager.ItemManager.GrenadeItemId] = 1;
				break;
			case CharacterType.Scout:
				Inventory[avatarManager.gameManager.ItemManager.MedkitItemId] = 1;
				break;
			case CharacterType.BigGuy:
				break;
			}
			RefreshItemModifiers();
			CalculateAttributes();
		}

		internal bool Visible => invisible == 0;
		internal bool Audible { get; private set; }

		public AudibilityZone.Kind AudibilityZone { get; private set; }

		internal bool VisibleOnMap { get; set; }

		internal Vector3 NetworkVelocity { get; set; }
		internal Vector3 Velocity { get; set; }
		internal Vector3 WishDirection
		{
			get => wishDirection;
			// A zero vector is replaced by the current facing, so Quaternion.LookRotation never
			// receives zero and facing holds when there is no input.
			set => wishDirection = (value != Vector3.zero) ? value : character.transform.forward;
		}
		internal Vector3 TargetPosition { get; set; }
		internal bool TargetLocked { get; set; }
		internal int TargetId { get; set; }
		internal float TurnSpeed { get; set; }
		internal Buttons Buttons { get; set; }
		internal Vector3 LookDirection { get; private set; }

		/// <summary>
		/// Starts at 1. HealthInited stays false until the first assignment, which keeps the heal
		/// label and sound from playing on the initial value.
		/// </summary>
		private int health = 1;
		/// <summary>
		/// On an increase outside kneeling and finishing, and without the knee buff, it shows a
		/// heal label (to the owner or while visible) and plays a sound for heals over 15. On a
		/// decrease it costs stealth points. With health-dependent passives it recomputes
		/// attributes when the health tenth changes, with health set first because
		/// CalculateAttributes reads it.
		/// </summary>
		internal int Health
		{
			get => health;
			set
			{
				if (health < value && CurrentState != State.Knee && CurrentState != State.Finishing && !HasKneeStateBuff) {
					int diff = value - health;
					if (isLocalAvatar || Visible) {
						if (HealthInited) {
							avatarManager.gameManager.EffectManager.CreateHealingLabel(character.head.position, diff);
						}
					}

					if (HealthInited && diff > 15) {
						avatarManager.gameManager.GameAudioManager.PlayHealSound(character.head.position, CharacterType);
					}
				}

				if (isLocalAvatar && health > value) {
					avatarManager.gameManager.CameraController.UpdateLastMoveTime();
				}

				if (health > value) {
					DecreaseStealthPoints(Settings.Instance.stealthSettings.decreaseStealthPointsCountByDamage);
				}
				if (healthDependentAttributes) {
					// Integer tenths of max health. Example with max 100: going from 95 to 85
					// changes the tenth from 9 to 8 and triggers a recompute, while going from 95
					// to 91 stays at 9 and does not.
					int oldVal = 10 * health / MaxHealth;
					int newVal = 10 * value / MaxHealth;
					if (oldVal != newVal) {
						health = value;
						CalculateAttributes();
					}
				}
				health = value;
				HealthInited = true;
			}
		}

		/// <summary>
		/// With the knee regen buff, |deathHealth| is subtracted from health before dividing by max
		/// health.
		/// </summary>
		internal float HealthRelative => (float)((!HasKneeStateBuff) ? Health : Health - Math.Abs(Settings.Instance.kneeStateSettings.deathHealth)) / (float)MaxHealth;
		internal int MaxHealth => (int)attributes.GetCalculatedValue(AttributeType.MaxHealth);
		internal int MaxArmor => (int)attributes.GetCalculatedValue(AttributeType.MaxArmor);

		private int armor;

		/// <summary>
		/// Clamped to [0, MaxArmor]. For the local avatar a drop is reported as armor spent.
		/// Example: armor 50 set to -10 is stored as 0 and reports 50.
		/// </summary>
		internal int Armor
		{
			get => armor;
			set
			{
				int old = armor;
				if (value < 0) {
					armor = 0;
				} else if (value > MaxArmor) {
					armor = MaxArmor;
				} else {
					armor = value;
				}

				if (isLocalAvatar) {
					int delta = old - armor;
					if (delta > 0) {
						avatarManager.gameManager.gameEventManager.ArmorPointsSpent(delta);
					}
				}
			}
		}

		internal float ArmorRelative => (float)Armor / (float)MaxArmor;

		/// <summary>
		/// Counts every zone entered. A hiding zone also plays the bush effect and records its id
		/// and object for InInvisibleZone, random rustles and reveals. Sounds start only if not
		/// already playing, so overlapping zones do not restart them.
		/// </summary>
		internal void AddStealthAvatarZoneInfluence(StealthAvatarZone stealthAvatarZone, bool hide)
		{
			stealthAvatarZoneInfluence++;
			if (hide) {
				avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZone);
				if (!stealthZoneInvisibleEnterAudioSource.isPlaying) {
					stealthZoneInvisibleEnterAudioSource.Play();
				}
				stealthAvatarZoneInvisibleInfluence++;
				stealthAvatarZoneInvisibleIds.Add(stealthAvatarZone.Id);
				stealthAvatarZones.Add(stealthAvatarZone);
			} else {
				if (!stealthZoneNonInvisibleEnterAudioSource.isPlaying) {
					stealthZoneNonInvisibleEnterAudioSource.Play();
				}
			}
		}
		/// <summary>
		/// The reverse of the add, with the first matching id swapped out of both bags at the same
		/// index so ids and zones stay parallel.
		/// </summary>
		internal void RemoveStealthAvatarZoneInfluence(StealthAvatarZone stealthAvatarZone, bool hide)
		{
			stealthAvatarZoneInfluence--;
			if (hide) {
				avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZone);
				if (!stealthZoneInvisibleExitAudioSource.isPlaying) {
					stealthZoneInvisibleExitAudioSource.Play();
				}
				stealthAvatarZoneInvisibleInfluence--;
				for (int i = 0; i < stealthAvatarZoneInvisibleIds.Count; i++) {
					if (stealthAvatarZoneInvisibleIds[i] == stealthAvatarZone.Id) {
						stealthAvatarZoneInvisibleIds.TryReplaceByLastElement(i);
						stealthAvatarZones.TryReplaceByLastElement(i);
						break;
					}
				}
			}
		}
		internal bool InInvisibleZone(int zoneId)
		{
			for (int i = 0; i < stealthAvatarZoneInvisibleIds.Count; i++) {
				if (stealthAvatarZoneInvisibleIds[i] == zoneId) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Counts per zone kind, so overlapping zones of one kind keep its bit set. The bit is set
		/// on add and removed by XOR when the count falls to 0. Removing a kind that was never
		/// added throws, because the dictionary lookup fails.
		/// </summary>
		private Dictionary<AudibilityZone.Kind, int> audibilityZonesInfluence = new Dictionary<AudibilityZone.Kind, int>();
		internal void AddAudibilityZoneInfluence(AudibilityZone.Kind kind)
		{
			AudibilityZone |= kind;

			if (audibilityZonesInfluence.ContainsKey(kind)) {
				audibilityZonesInfluence[kind]++;
			} else {
				audibilityZonesInfluence.Add(kind, 1);
			}
		}
		internal void RemoveAudibilityZoneInfluence(AudibilityZone.Kind kind)
		{
			audibilityZonesInfluence[kind]--;
			if (audibilityZonesInfluence[kind] <= 0) {
				AudibilityZone ^= kind;
			}
		}

		/// <summary>
		/// Zeroes both stealth counters and all audibility state. This runs on spawn, on corpse
		/// creation and on entering a vehicle.
		/// </summary>
		private void ResetZonesInfluence()
		{
			stealthAvatarZoneInfluence = 0;
			stealthAvatarZoneInvisibleInfluence = 0;
			audibilityZonesInfluence.Clear();
			AudibilityZone = Client.MonoBehaviours.AudibilityZone.Kind.None;
		}

		/// <summary>
		/// The ragdoll prefab is chosen by CharacterType and skinned with the avatar's current skin
		/// name.
		/// </summary>
		private RagdollObject InstantiateNewRagdoll()
		{
			Transform ragdollTransform = UnityEngine.Object.Instantiate(Resources.Load<Transform>("Prefabs/Characters/Ragdoll/" + CharacterType));
			CharacterSkinnedMeshCreator.RequestCreate(ragdollTransform, skinName, true, true);
			ragdollTransform.name = "CharacterRagdoll";
			return new RagdollObject(ragdollTransform);
		}

		/// <summary>
		/// Recursive pose copy matching children by name one level at a time. Children missing on
		/// the target are skipped along with their subtrees.
		/// </summary>
		private void CopyObjTransformParams(Transform copyFrom, Transform copyTo)
		{
			copyTo.localPosition = copyFrom.localPosition;
			copyTo.localRotation = copyFrom.localRotation;
			for (int i = 0; i < copyFrom.childCount; i++) {
				Transform child = copyTo.Find(copyFrom.GetChild(i).name);
				if (child != null) {
					CopyObjTransformParams(copyFrom.GetChild(i), child);
				}
			}
		}

		/// <summary>
		/// Adds one stack if the slot exists and its cooldown has run out, capped at maxCount, and
		/// restarts both timers. Example with maxCount 3: going 0 to 1 and 1 to 2 clears the HUD
		/// cooldown, and reaching 3 does not.
		/// </summary>
		internal void AddLocalBuff(LocalBuffType localBuffType)
		{
			int index = (int)localBuffType;
			if (LocalBuffs[index] == null) {
				return;
			}
			LocalBuffInfo info = LocalBuffs[index];
			if (info.cooldownTimer <= 0f) {
				info.count = Mathf.Min(info.count + 1, info.maxCount);
				info.cooldownTimer = info.cooldown;
				info.activeTimer = info.activeTime;
				if (info.count < info.maxCount) {
					avatarManager.gameManager.HUD.consumables.SetCooldown(info.itemId, 0f);
				}
			}
		}

		/// <summary>
		/// Only skill consumables count. The first passive with the AbilityHit condition decides,
		/// and the victim is marked only if that passive's action is DeathMark.
		/// </summary>
		public void DeathMark(int victimAvatarId, int weaponId)
		{
			ItemData weaponData = Settings.Instance.itemSettings.GetItem(weaponId);
			if (weaponData == null ||
				weaponData.slot != SlotType.Consumables ||
				!((ConsumableItemData) weaponData).Skill) {
				return;
			}
			for (int i = 0; i < this.passiveSkills.Count; i++) {
				var itemData = Settings.Instance.itemSettings.Items[this.passiveSkills[i]].data;
				if (itemData is PassiveSkill passiveSkill && passiveSkill.condition == PassiveSkill.Condition.AbilityHit) {
					if (passiveSkill.action == PassiveSkill.Action.DeathMark) {
						markedAvatars.Add(victimAvatarId);
					}
					break;
				}
			}
		}

		/// <summary>
		/// A single sphere-cast shot of radius 1 m from a given spawn point along ShotDirection,
		/// used for non-projectile directional consumables. A miss ends the tracer 40 m ahead. On a
		/// miss hitInfo is a default value, so the tracer distance passed is 0.
		/// </summary>
		public void Shoot(int weaponId, int damage, float range, Vector3 bulletSpawnPosition, HitType hitType)
		{
			Vector3 direction = ShotDirection;
			Vector3 position;
			EffectManager em = avatarManager.gameManager.EffectManager;
			if (isLocalAvatar) {
				avatarManager.gameManager.CameraController.UpdateLastMoveTime();
			}
			if (Physics.SphereCast(bulletSpawnPosition, 1f, direction, out var hitInfo, range, hitMask)) {
				position = hitInfo.point;
				var normalRotation = Quaternion.LookRotation(hitInfo.normal);

				var result = ProcessHit(hitInfo, position, direction, normalRotation, weaponId, damage, 1f, true, out _);
				PhysicMaterial collider = hitInfo.collider.sharedMaterial;

				switch (hitType) {
				case HitType.Weapon:
					if (result != HitResult.Avatar) {
						avatarManager.gameManager.GameAudioManager.PlayHitSound(collider == null ? null : collider.name, hitInfo.point);
					}
					break;
				case HitType.Bow:
					avatarManager.gameManager.GameAudioManager.PlayHitSound("BowHit", hitInfo.point, true);
					break;
				}
			} else {
				position = bulletSpawnPosition + direction * 40;
			}

			if (hitType == HitType.Weapon) {
				if (Visible || isLocalAvatar) {
					var dis = hitInfo.distance;
					em.Emit(EffectManager.EffectType.Tracer, bulletSpawnPosition, position, 1, dis);
					em.Emit(EffectManager.EffectType.TracerGlow, bulletSpawnPosition - new Vector3(0, 1.5f, 0), position, 1, dis);
				}				
			}
		}
		/// <summary>
		/// Applies a hit in a fixed order: avatars first, then vehicles, then mines. Damage gets
		/// the stealth bonus percent while in any stealth zone. Example: 40 damage with a 25% bonus
		/// becomes 50. damage is passed by reference, so CheckHitAvatar may change it before the
		/// label math below.
		/// </summary>
		private HitResult ProcessHit(RaycastHit hitInfo, Vector3 position, Vector3 direction, Quaternion rotation, int curWeapon, float damage,
			float piercing, bool isCritical, out AvatarController victimAvatar)
		{
			if (stealthAvatarZoneInfluence != 0) {
				damage += damage * attributes.GetCalculatedValue(AttributeType.RelativeStealthDamageBonus) * 0.01f;
			}

			EffectManager em = avatarManager.gameManager.EffectManager;
			if (avatarManager.CheckHitAvatar(hitInfo.collider.gameObject, id, curWeapon, ref damage, isCritical, out victimAvatar)) {
				// A hit on the bounding sphere shows shield effects instead of blood and damage
				// labels.
				if (hitInfo.collider.gameObject.name == "BoundingSphere") {
					em.Emit(EffectManager.EffectType.ShieldHit, position, rotation, 1);
					em.Emit(EffectManager.EffectType.ShieldHitGlow, position, rotation, 1);
				} else {
					if (isCritical) {
						em.EmitFromPool("Meat_crit", victimAvatar.character.center.transform.position,
							Quaternion.LookRotation(-direction));
					} else {
						em.EmitFromPool("Meat", victimAvatar.character.center.transform.position, Quaternion.LookRotation(direction));
					}

					// protection calculation
					float protectedDamage = damage * piercing;
					// Estimates the damage shown. The piercing share passes straight through, the
					// rest is absorbed by armor, and any overflow adds back. Example: 50 damage at
					// 0.4 piercing gives 20 through and 30 against 10 armor, so 20 overflows and
					// 40 is shown, plus any Injury amount. This value feeds only the label and the
					// critical event.
					float damageToProtection = damage - protectedDamage;
					int armor = victimAvatar.Armor;

					if (damageToProtection > armor) {
						protectedDamage += damageToProtection - armor;
					}

					BuffInfo injuryInfo = victimAvatar.GetBuffInfo(BuffType.Injury);
					if (injuryInfo.isActive) {
						protectedDamage += injuryInfo.amount;
					}

					if (isLocalAvatar || avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest) {
						if (isCritical) {
							avatarManager.gameManager.gameEventManager.CriticalDamageCausedToEnemy((int)protectedDamage);
						}
						em.CreateDamageLabel(character.transform.position, position, (int)protectedDamage, isCritical);
					}

					if (victimAvatar.isLocalAvatar) {
						avatarManager.gameManager.CameraController.AimPunch(direction);
					}
				}
				return HitResult.Avatar;
			}

			if (avatarManager.gameManager.VehicleManager.ProcessVehicleHit(
				hitInfo.collider.gameObject, id, (int)damage)) {
				em.Emit(EffectManager.EffectType.Dust, position, rotation, 4);
				em.Emit(EffectManager.EffectType.Concrete, position, rotation, 5);
				return HitResult.Vehicle;
			}

			if (avatarManager.gameManager.mineManager.ProcessHit(hitInfo.collider.gameObject, id, damage)) {
				em.Emit(EffectManager.EffectType.Dust, position, rotation, 4);
				em.Emit(EffectManager.EffectType.Concrete, position, rotation, 5);
				return HitResult.Mine;
			}

			return HitResult.No;
		}

		/// <summary>
		/// Collects melee targets within maxKnifeDistance of the centre bone, excluding the player
		/// layer. The distance is checked again from the feet and the horizontal angle to the
		/// camera direction must be within maxKnifeAngle. Results come from the shared
		/// PhysicsUtility buffer, so they must be read before another non-alloc query reuses it.
		/// </summary>
		private void SaveMeleeTargets()
		{
			int hitLayerMask = hitMask & ~playerLayerMask;
			int amountTargets = Physics.OverlapSphereNonAlloc(
				character.center.position,
				Settings.Instance.playerSettings.maxKnifeDistance,
				PhysicsUtility.castColliderBuffer, hitLayerMask);
			float maxDist = Settings.Instance.playerSettings.maxKnifeDistance;
			maxDist *= maxDist;
			Vector3 cameraDirection = avatarManager.gameManager.CameraController.DirectionHorizontal;
			cameraDirection.y = 0;
			cameraDirection.Normalize();
			for (int i = 0; i < amountTargets; ++i) {
				Collider connected = PhysicsUtility.castColliderBuffer[i];
				// A collider is added only once, so it takes at most one hit per swing.
				if (savedMeleeHitColliders.Contains(connected)) {
					continue;
				}
				Vector3 connectionDir = connected.transform.position - character.transform.position;
				if (connectionDir.sqrMagnitude > maxDist) {
					continue;
				}
				connectionDir.y = 0;
				connectionDir.Normalize();
				if (Vector3.Angle(cameraDirection, connectionDir) > Settings.Instance.playerSettings.maxKnifeAngle) {
					continue;
				}
				savedMeleeHitColliders.Add(connected);
			}
		}

		/// <summary>
		/// Lands one swing. One damage and critical roll is shared by all targets. Example: a crit
		/// chance of 25 is compared as 0.25 against Random.value. Targets are filtered again by
		/// range and angle. Damage is passed by reference, so changes CheckHitAvatar makes carry to
		/// later targets in the same swing.
		/// </summary>
		internal void ProcessMeleeHit()
		{
			SaveMeleeTargets();

			var em = avatarManager.gameManager.EffectManager;
			float maxDist = Settings.Instance.playerSettings.maxKnifeDistance;
			maxDist *= maxDist;
			Vector3 cameraDirection = avatarManager.gameManager.CameraController.DirectionHorizontal;
			cameraDirection.y = 0;
			cameraDirection.Normalize();

			float damage = attributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);
			bool isCritical = attributes.GetCalculatedValue(AttributeType.CriticalDamageChance) * 0.01f >= UnityEngine.Random.value;

			if (isCritical) {
				damage *= attributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) * 0.01f;
			}

			foreach (var connected in savedMeleeHitColliders) {
				if (connected == null) continue;

				Vector3 connectionDir = connected.transform.position - character.transform.position;

				if (connectionDir.sqrMagnitude > maxDist) continue;

				connectionDir.y = 0;
				connectionDir.Normalize();
				if (Vector3.Angle(cameraDirection, connectionDir) > Settings.Instance.playerSettings.maxKnifeAngle) continue;

				if (avatarManager.CheckHitAvatar(connected.gameObject, id, Equipment.PeekItem(EquipmentSlotType.MeleeWeapon), ref damage,
					isCritical, out var victimAvatar, true)) {
					Vector3 pos = victimAvatar.character.center.position;
					var hitVector = character.center.transform.position - pos;
					var rot = Quaternion.LookRotation(hitVector);

					if (victimAvatar.Visible || victimAvatar.isLocalAvatar) {
						if (victimAvatar.buffs[(int)BuffType.Shield].isActive) {
							pos += hitVector;
							em.Emit(EffectManager.EffectType.ShieldHit, pos, rot, 1);
							em.Emit(EffectManager.EffectType.ShieldHitGlow, pos, rot, 1);
						} else {
							em.EmitFromPool("Meat", pos, rot);

							if (isLocalAvatar || avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest) {
								em.CreateDamageLabel(character.transform.position, connected.transform.position, (int)damage,
									isCritical);
								if (isCritical) {
									avatarManager.gameManager.gameEventManager.CriticalDamageCausedToEnemy((int)damage);
								}
							}
						}
					}
				} else {
					// We should not check against our avatar's hit box!
					if (connected.gameObject != character.gameObject) {
						// Non-avatar colliders are offered to the mine manager, so a swing can
						// damage mines.
						avatarManager.gameManager.mineManager.ProcessHit(connected.gameObject, id, damage);
					}
				}
			}

			savedMeleeHitColliders.Clear();
		}

		/// <summary>
		/// Runs each frame in melee mode while no launch is pending. The melee model stays loaded
		/// and the weapon state advances. A swing happens when Melee is held and the cooldown has
		/// passed, which is 60 / fire rate. Example: 120 per minute gives 0.5 s between swings.
		/// </summary>
		private void Melee()
		{
			if (!consumableBulletLauncher.NewLaunchAvailable) {
				return;
			}
			int meleeWeaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
			LoadWeapon(meleeWeaponId);
			animator.SetWeaponType(Client.Game.Items.WeaponType.Machete);
			UpdateWeaponState();
			if ((Buttons & Buttons.Melee) != 0 && nextShotTime <= Time.time) {
				primaryWeapon.PlayShot();
				animator.PlayShot();
				savedMeleeHitColliders.Clear();
				// Nothing else lands the swing: its hit comes with it, and collects its targets.
				ProcessMeleeHit();
				nextShotTime = Time.time + 60f / attributes.GetCalculatedValue(AttributeType.WeaponFireRate);
			}
		}

		/// <summary>
		/// spread is the full cone angle in degrees. A random point in the unit sphere is added to
		/// the direction scaled by 1 / tan(spread / 2), which for a unit direction limits the
		/// deviation to about spread / 2. Example: spread 10 gives a scale of about 11.43, and a
		/// deviation of 1 tilts the shot about 5 degrees. A spread of 0 or less returns the input
		/// unchanged.
		/// </summary>
		public static Vector3 CalculateBulletDirection(Vector3 originalDirection, float spread)
		{
			if (spread <= 0f) {
				return originalDirection;
			}
			Vector3 deviation = UnityEngine.Random.insideUnitSphere;
			float distance = 1f / Mathf.Tan(spread * 0.5f * Mathf.Deg2Rad);
			return (originalDirection * distance + deviation).normalized;
		}

		/// <summary>
		/// One frame of the barrage consumable, using consumableAttributes instead of weapon
		/// attributes and forcing Ready. With a second muzzle, shots alternate between the two
		/// spawn points. The ray starts 0.5 m ahead of the muzzle, and the crit chance adds the
		/// consumable's item modifier. Hidden remote avatars make shot noise instead of drawing a
		/// tracer.
		/// </summary>
		private void Gush()
		{
			recoilController.SetRecoilParams(consumableAttributes.GetCalculatedValue(AttributeType.WeaponRecoilReturn),
				consumableAttributes.GetCalculatedValue(AttributeType.WeaponRecoilMaxError));
			CurWeaponState = WeaponState.Ready;
			if (nextShotTime > Time.time) {
				return;
			}
			if (isLocalAvatar) {
				avatarManager.gameManager.CameraController.Fire(consumableAttributes);
			}
			gushLeftShot = !gushLeftShot;
			primaryWeapon.PlayShot();
			EffectManager em = avatarManager.gameManager.EffectManager;
			if (Visible || isLocalAvatar) {
				Vector3 muzzlePosition = primaryWeapon.bulletSpawn.position;
				Quaternion muzzleRotation = primaryWeapon.bulletSpawn.rotation;
				if (primaryWeapon.bulletSpawn2 != null && !gushLeftShot) {
					muzzlePosition = primaryWeapon.bulletSpawn2.position;
					muzzleRotation = primaryWeapon.bulletSpawn2.rotation;
				}
				em.Emit(primaryWeapon.muzzleEffect, muzzlePosition, muzzleRotation, 1);
				em.Emit(primaryWeapon.shellEffect, primaryWeapon.shellSpawn.position, primaryWeapon.shellSpawn.rotation, 1);
			}

			Vector3 tracerStart = primaryWeapon.bulletSpawn.position;
			Vector3 direction = ShotDirection;
			if (primaryWeapon.bulletSpawn2 != null && !gushLeftShot) {
				tracerStart = primaryWeapon.bulletSpawn2.position;
			}
			float spread = consumableAttributes.GetCalculatedValue(AttributeType.WeaponSpread);
			if (inAim) {
				spread *= 0.7f;
			}
			direction = CalculateBulletDirection(direction, spread);
			float range = consumableAttributes.GetCalculatedValue(AttributeType.WeaponRange);
			if (isLocalAvatar) {
				avatarManager.gameManager.CameraController.UpdateLastMoveTime();
			}

			Vector3 hitPoint;
			if (avatarManager.RaycastAvatarSphere(primaryWeapon.bulletSpawn.position + direction * 0.5f, direction,
				out var hitInfo, out var hitObject, range)) {
				hitPoint = hitInfo.point;
				var normalRotation = Quaternion.LookRotation(hitInfo.normal);
				float damage = consumableAttributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);
				float critChance = consumableAttributes.GetCalculatedValue(AttributeType.CriticalDamageChance) * 0.01f;
				if (GetItemModifier(chosenConsumable, out ItemModifier itemModifier)) {
					critChance += itemModifier.critChance * 0.01f;
				}
				bool isCritical = critChance >= UnityEngine.Random.value;
				if (isCritical) {
					damage *= consumableAttributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) * 0.01f;
				}
				float piercing = consumableAttributes.GetCalculatedValue(AttributeType.ArmorPiercing) * 0.01f;
				if (ProcessHit(hitInfo, hitInfo.point, direction, normalRotation, chosenConsumable, damage, piercing, isCritical, out _) != HitResult.Avatar) {
					PhysicMaterial material = hitInfo.collider.sharedMaterial;
					avatarManager.gameManager.GameAudioManager.PlayHitSound(material == null ? null : material.name, hitInfo.point);
					if (material != null) {
						em.EmitFromPool(material.name, hitInfo.point, primaryWeapon.bulletSpawn.rotation);
					}
				}
			} else {
				hitPoint = primaryWeapon.bulletSpawn.position + direction * 40f;
			}

			if (Visible || isLocalAvatar) {
				em.Emit(primaryWeapon.tracerEffect, tracerStart, hitPoint, 1, hitInfo.distance);
			} else {
				avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Shot, character.transform.position, isLocalAvatar);
			}
			recoilController.AddRecoil(consumableAttributes.GetCalculatedValue(AttributeType.WeaponRecoil));
			nextShotTime = Time.time + 60f / consumableAttributes.GetCalculatedValue(AttributeType.WeaponFireRate);
		}

		/// <summary>
		/// Per-frame primary weapon logic. It keeps the model and animation current, advances
		/// weapon state, and for the local avatar turns the weapon horizontally toward the laser
		/// target. It auto-reloads or switches on an empty clip, gates firing by state, trigger,
		/// burst and cooldown, then fires bulletsPerShot rays and updates ammo and timing.
		/// </summary>
		private void Weapon()
		{
			var weaponData = (WeaponItemData)Settings.Instance.itemSettings.Items[Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon)].data;
			LoadWeapon(Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon));
			animator.SetWeaponType(weaponData.weaponType);
			UpdateWeaponState();

			if (isLocalAvatar) {
				if (weaponState == WeaponState.Ready || weaponState == WeaponState.Reloading) {
					Vector3 aimDirection = avatarManager.gameManager.Laser.TargetPoint - character.currentWeapon.transform.position;
					aimDirection.y = 0;
					character.currentWeapon.transform.rotation = Quaternion.LookRotation(aimDirection);
				}
			}

			int itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int baseItemId = itemId >= 0 ? Settings.Instance.itemSettings.Items[itemId].baseItem : -1;
			// A weapon with no clip entry is not fired. ResetWeapon creates the entry, and it is
			// missing for a local player who had no reserve when the weapon was set up.
			if (!Clips.ContainsKey(baseItemId)) {
				return;
			}

			// Only avatars this client simulates (the local avatar, its own bots, or every avatar
			// in BalanceTest) auto-reload or auto-switch at zero rounds.
			if (avatarManager.LocalAvatar == this || avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest ||
				IsBot && peerId == avatarManager.LocalAvatarId) {
				if (CurWeaponState == WeaponState.Ready && Clips[baseItemId] == 0) {
					if (HasItem(baseItemId) && consumableBulletLauncher.NewLaunchAvailable) {
						ReloadWeapon();
					} else if (GetHasAmmo(Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon))) {
						SwitchWeapon();
					}
				}
			}

			recoilController.SetRecoilParams(attributes.GetCalculatedValue(AttributeType.WeaponRecoilReturn),
				attributes.GetCalculatedValue(AttributeType.WeaponRecoilMaxError));

			if (isLocalAvatar || IsBot && peerId == avatarManager.LocalAvatarId) {
				if (Clips[baseItemId] == 0) {
					currentShot = 0;
					return;
				}
			}

			bool fire = (Buttons & Buttons.Fire) != 0;
			if (primaryWeapon.shotLoopAudioSource != null) {
				if (fire) {
					if (!primaryWeapon.shotLoopAudioSource.isPlaying) {
						primaryWeapon.shotLoopAudioSource.Play();
					}
				} else {
					primaryWeapon.shotLoopAudioSource.Stop();
				}
			}
			// In semi-automatic mode fire is true only on the frame the trigger goes down, because
			// triggerState keeps the previous frame's button.
			if (weaponData.fireMode == FireMode.Semi) {
				fire &= !triggerState;
			}
			triggerState = (Buttons & Buttons.Fire) != 0;

			// Once a burst has started (currentShot above 0) it continues without the trigger
			// held, at the burst rate.
			if (CurWeaponState != WeaponState.Ready || !(fire || currentShot > 0) || nextShotTime > Time.time) {
				return;
			}

			float range = attributes.GetCalculatedValue(AttributeType.WeaponRange);
			AvatarController target = null;
			if (TargetLocked && TargetId >= 0) {
				target = avatarManager.GetAvatar(TargetId);
			}
			if (isLocalAvatar) {
				avatarManager.gameManager.CameraController.Fire(attributes);
			}
			DecreaseStealthPoints(weaponData.shotStealthPointDecrease);
			float bulletsPerShot = attributes.GetCalculatedValue(AttributeType.WeaponBulletsCountPerShot);
			if (isLocalAvatar) {
				avatarManager.gameManager.CameraController.UpdateLastMoveTime();
			}

			for (int i = 0; i < bulletsPerShot; i++) {
				Vector3 direction = ShotDirection;
				float spread = attributes.GetCalculatedValue(AttributeType.WeaponSpread);
				if (inAim) {
					spread *= 0.7f;
				}
				bool forceMiss = false;
				// Bots shoot worse as BotPowerMultiplier falls. Example: at 0.8 a bot misses a
				// human target outright 20% of the time and gets 1.7 extra degrees of spread.
				if (IsBot) {
					if (target != null && !target.IsBot) {
						forceMiss = UnityEngine.Random.value < 1f - avatarManager.gameManager.BotManager.BotPowerMultiplier;
					}
					spread += (1f - avatarManager.gameManager.BotManager.BotPowerMultiplier) * 8.5f;
				}
				direction = CalculateBulletDirection(direction, spread + recoilController.Recoil);
				Vector3 hitPoint;
				float hitDistance = range;
				Vector3 rayStart = primaryWeapon.bulletSpawn.position + direction * 0.5f;

				// Weapons that fire consumables do not hit-scan. The launch target is where the
				// ray meets geometry or the end of range, dropped onto the ground below it (or set
				// to 0.15 m height if nothing is below), and UpdateWeaponState launches it later.
				if (weaponData.CanShootWithConsumables) {
					Vector3 launchTarget = rayStart + direction * range;
					if (Physics.Raycast(rayStart, direction, out var groundHit, range + 0.1f, hitMask)) {
						launchTarget = groundHit.point;
					}
					if (Physics.Raycast(launchTarget, Vector3.down, out groundHit, launchTarget.y, hitMask)) {
						launchTarget.y = groundHit.point.y;
					} else {
						launchTarget.y = 0.15f;
					}
					consumableBulletLauncher.PrepareLaunch(weaponData.ConsumableBulletId, launchTarget);
				} else {
					Vector3 tracerStart = primaryWeapon.bulletSpawn.position;
					EffectManager em = avatarManager.gameManager.EffectManager;
					if (Physics.Raycast(rayStart, direction, out var hitInfo, range, hitMask) && !forceMiss) {
						hitDistance = hitInfo.distance;
						var bulletReceiver = hitInfo.transform.GetComponent<BulletReceiver>();
						if (bulletReceiver != null) {
							bulletReceiver.OnAvatarBulletReceived?.Invoke(this);
						}
						hitPoint = hitInfo.point;
						var normalRotation = Quaternion.LookRotation(hitInfo.normal);
						float damage = attributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);
						bool isCritical = false;
						// A critical hit needs the locked target to be hit directly, and the
						// horizontal angle between the shot and the target to fall inside the cone
						// the critical radius covers at that distance. Example: a radius of 0.5 at
						// 10 m gives asin(0.05), about 2.9 degrees.
						if (target != null) {
							GameObject hitObject = hitInfo.collider.gameObject;
							if (hitObject == target.character.gameObject ||
								hitObject.transform.parent != null && hitObject.transform.parent.gameObject == target.character.gameObject) {
								Vector3 flatDirection = direction;
								flatDirection.y = 0;
								flatDirection.Normalize();
								Vector3 toTarget = target.character.transform.position - rayStart;
								toTarget.y = 0;
								float angle = Vector3.Angle(flatDirection, toTarget.normalized);
								float criticalAngle = Mathf.Asin(Settings.Instance.playerSettings.newAutoAimCriticalRadius / toTarget.magnitude) * Mathf.Rad2Deg;
								isCritical = angle < criticalAngle;
							}
						}
						if (isCritical) {
							damage *= attributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) * 0.01f;
						}
						if (inAim) {
							damage *= 1.5f;
						}
						float piercing = attributes.GetCalculatedValue(AttributeType.ArmorPiercing) * 0.01f;
						HitResult hitResult = ProcessHit(hitInfo, hitInfo.point, direction, normalRotation, itemId, damage, piercing, isCritical, out _);
						if (hitResult != HitResult.Avatar) {
							PhysicMaterial material = hitInfo.collider.sharedMaterial;
							// When a locked target was missed and nothing damageable was hit, up
							// to 10 random rays near the target look for a non-avatar surface. The
							// impact is shown there so a miss lands visibly beside the target.
							// Example: spread plus recoil of 15 gives a radius of max(0.5 * 3,
							// 1.5) = 1.5, and 45 or more gives 3.
							if (hitResult == HitResult.No && target != null) {
								material = null;
								int attempts = 0;
								Vector3 targetPosition = target.character.transform.position;
								Vector3 missStart = primaryWeapon.bulletSpawn.position + ShotDirection * 0.5f;
								while (attempts++ < 10) {
									float missRadius = Mathf.Max(Mathf.Clamp01((spread + recoilController.Recoil) / 30f) * 3f, 1.5f);
									Vector2 offset = UnityEngine.Random.insideUnitCircle * missRadius;
									Vector3 missDirection = (targetPosition + new Vector3(offset.x, 0, offset.y) - ShotDirection * missRadius - missStart).normalized;
									if (avatarManager.RaycastAvatarSphere(missStart, missDirection, out var missHit, out var missObject, range)) {
										float noDamage = 0f;
										if (!avatarManager.CheckHitAvatar(missObject, id, itemId, ref noDamage, false, out _, false, false)) {
											hitDistance = missHit.distance;
											hitPoint = missHit.point;
											material = missHit.collider.sharedMaterial;
											break;
										}
									}
								}
							}
							avatarManager.gameManager.GameAudioManager.PlayHitSound(material == null ? null : material.name, hitInfo.point);
							if (material != null) {
								em.EmitFromPool(material.name, hitPoint, primaryWeapon.bulletSpawn.rotation);
							}
						}
					} else {
						hitPoint = primaryWeapon.bulletSpawn.position + direction * 40f;
						// If the ray hit nothing but a target is locked, the scatter aims at a
						// point along LookDirection at the target's distance, 0.35 m below the
						// target's feet height.
						if (target != null) {
							int attempts = 0;
							float targetDistance = (target.character.transform.position - character.transform.position).magnitude;
							Vector3 aimPoint = primaryWeapon.bulletSpawn.position + LookDirection * targetDistance;
							aimPoint.y = target.character.transform.position.y - 0.35f;
							Vector3 missStart = primaryWeapon.bulletSpawn.position + ShotDirection * 0.5f;
							while (attempts++ < 10) {
								float missRadius = Mathf.Max(Mathf.Clamp01((spread + recoilController.Recoil) / 30f) * 3f, 1.5f);
								Vector2 offset = UnityEngine.Random.insideUnitCircle * missRadius;
								Vector3 missDirection = (aimPoint + new Vector3(offset.x, 0, offset.y) - missStart).normalized;
								if (avatarManager.RaycastAvatarSphere(missStart, missDirection, out var missHit, out var missObject, range)) {
									float noDamage = 0f;
									if (!avatarManager.CheckHitAvatar(missObject, id, itemId, ref noDamage, false, out _, false, false)) {
										hitDistance = missHit.distance;
										hitPoint = missHit.point;
										PhysicMaterial material = missHit.collider.sharedMaterial;
										avatarManager.gameManager.GameAudioManager.PlayHitSound(material == null ? null : material.name, hitInfo.point);
										if (material != null) {
											em.EmitFromPool(material.name, hitPoint, primaryWeapon.bulletSpawn.rotation);
										}
										break;
									}
								}
							}
						}
					}
					em.Emit(primaryWeapon.tracerEffect, tracerStart, hitPoint, 1, hitDistance);
				}

				recoilController.AddRecoil(attributes.GetCalculatedValue(AttributeType.WeaponRecoil));
				if (!Visible && !isLocalAvatar) {
					avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Shot, character.transform.position, isLocalAvatar);
				}
			}

			if (!weaponData.CanShootWithConsumables) {
				PlayShotEffects();
			}
			// Only the simulating client spends ammo, so remote copies do not change their clip
			// counts.
			if (isLocalAvatar || IsBot && peerId == avatarManager.LocalAvatarId ||
				avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest) {
				Clips[baseItemId]--;
			}
			// Example: fire rate 600 and burst rate 1200 with a burst of 3 fires shots 0.05 s
			// apart, then waits 0.1 s before the next burst.
			currentShot++;
			int burstLength = (int)attributes.GetCalculatedValue(AttributeType.WeaponBurstLength);
			if (currentShot >= burstLength) {
				currentShot = 0;
				nextShotTime = Time.time + 60f / attributes.GetCalculatedValue(AttributeType.WeaponFireRate);
				return;
			}
			nextShotTime = Time.time + 60f / attributes.GetCalculatedValue(AttributeType.WeaponBurstFireRate);
		}

		/// <summary>
		/// Rebuilds all attributes from scratch. It starts from zero bases and adds the live
		/// SmartModifiers for speed, then class abilities, specialization overrides, passive skills
		/// by condition, other inventory items and equipment. It finishes with the damage and
		/// protection SmartModifiers and the clip entries. Buff-driven speed, damage and protection
		/// then change each frame through the SmartModifier values without a rebuild.
		/// </summary>
		public void CalculateAttributes()
		{
			attributes.Clear();

			attributes.AddBaseAttributeValue(AttributeType.CameraHeightOffset, 0f);
			attributes.AddBaseAttributeValue(AttributeType.WeaponPreparationTime, 0f);
			attributes.AddBaseAttributeValue(AttributeType.WeaponDisarmamentTime, 0f);

			attributes.AddSmartModifier(AttributeType.PlayerVelocity, velocityModifier);
			attributes.AddSmartModifier(AttributeType.PlayerVelocity, seatModeVelocityModifier);
			var specSettings = Settings.Instance.GetCharacterSettings(CharacterType);
			attributes.AddModifiers(specSettings.passiveAbilities, attributeModifier: 1);
			// A specialization value above 0 replaces the class value: the value calculated so far
			// is removed from the base and the spec value is added in its place.
			if (SpecMaxHealth > 0f) {
				attributes.RemoveBaseAttributeValue(AttributeType.MaxHealth, attributes.GetCalculatedValue(AttributeType.MaxHealth));
				attributes.AddBaseAttributeValue(AttributeType.MaxHealth, SpecMaxHealth);
			}
			if (SpecMaxArmor > 0f) {
				attributes.RemoveBaseAttributeValue(AttributeType.MaxArmor, attributes.GetCalculatedValue(AttributeType.MaxArmor));
				attributes.AddBaseAttributeValue(AttributeType.MaxArmor, SpecMaxArmor);
			}
			if (SpecSpeed > 0f) {
				attributes.RemoveBaseAttributeValue(AttributeType.PlayerVelocity, attributes.GetCalculatedValue(AttributeType.PlayerVelocity));
				attributes.AddBaseAttributeValue(AttributeType.PlayerVelocity, SpecSpeed);
			}
			// Passive skills whose condition holds also add a stack to their local buff, so each
			// recalculation can stack one.
			for (int i = 0; i < passiveSkills.Count; i++) {
				var item = Settings.Instance.itemSettings.Items[passiveSkills[i]].data;
				if (item is PassiveSkill skill) {
					switch (skill.condition) {
					case PassiveSkill.Condition.Kill:
						continue; // The effect will be applied after the kill event
					case PassiveSkill.Condition.Always:
						attributes.AddModifiers(item, attributeModifier: 1);
						AddLocalBuff(skill.localBuffType);
						break;
					case PassiveSkill.Condition.RifleEquip: {
							//Check a weapon, we can't directly check if a weapon is rifle, add we can check if it is an assault rifle or Uzi
							int weaponItemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
							if (weaponItemId != avatarManager.gameManager.ItemManager.assaultRifleItemId &&
								weaponItemId != avatarManager.gameManager.ItemManager.uziItemId) {
								continue;
							}
							attributes.AddModifiers(item, attributeModifier: 1);
							AddLocalBuff(skill.localBuffType);
							break;
						}
					// The modifier is scaled by whole tenths of missing health. Example: 65 of 100
					// health gives (int)(10 - 6.5) = 3, so it applies three times, and at full
					// health it is skipped.
					case PassiveSkill.Condition.HealthDecreasedBy10Percent: {
							var percent = (int)(10f - 10f * health / MaxHealth);
							if (percent <= 0)
								continue;

							attributes.AddModifiers(item, attributeModifier: percent);
							AddLocalBuff(skill.localBuffType);
							break;
						}
					case PassiveSkill.Condition.HealthDecreasedBy70Percent: {
							// Applies only at or below 30% of max health.
							if (health > MaxHealth * .3f)
								continue;

							attributes.AddModifiers(item, attributeModifier: 1);
							AddLocalBuff(skill.localBuffType);
							break;
						}
					}
				} else {
					attributes.AddModifiers(item, attributeModifier: 1);
				}
			}
			// Equipment modifiers depend on IsMeleeHit, which is why the Foot branch recomputes
			// attributes whenever melee mode toggles.
			Equipment.AddModifiers(attributes, IsMeleeHit);

			ConfigureAnimator();
			attributes.AddSmartModifier(AttributeType.WeaponBulletDamage, damageModifier);
			attributes.AddSmartModifier(AttributeType.Protection, protectionModifier);
			attributes.AddBaseAttributeValue(AttributeType.ReloadAmmoAmount, 0);
			attributes.AddBaseAttributeValue(AttributeType.WeaponAmmoInClip, 0);
			// A weapon without a per-step reload amount reloads a whole magazine at once, so
			// ApplyReload and WeaponStateProgress always have a step size unless the clip size is
			// also 0.
			if ((int)attributes.GetCalculatedValue(AttributeType.ReloadAmmoAmount) == 0) {
				int mag = (int)attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
				attributes.AddBaseAttributeValue(AttributeType.ReloadAmmoAmount, mag);
			}
		}

		/// <summary>
		/// Sends the animator the current speed and the weapon raise, weapon lower and stand-up
		/// durations so animation lengths follow the attributes.
		/// </summary>
		private void ConfigureAnimator()
		{
			float movementSpeed = GetModifiedVelocityAttribute();
			float preparationDuration = attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
			float disarmamentDuration = attributes.GetCalculatedValue(AttributeType.WeaponDisarmamentTime);
			float riseFromKneesDuration = Settings.Instance.kneeStateSettings.riseFromKneeTime;
			animator.Configure(movementSpeed, preparationDuration, disarmamentDuration, riseFromKneesDuration);
		}

		/// <summary>
		/// Faces the wish direction, except during Preparation, when facing holds. The body turns
		/// only by yaw. LookDirection keeps the wish direction's vertical part with the horizontal
		/// part taken from the new facing. Example: a wish of (0, 0.5, 1) faces +Z and leaves
		/// LookDirection as (0, 0.5, 1) normalized.
		/// </summary>
		private void Look()
		{
			var wishDirection = WishDirection;

			if (weaponState == WeaponState.Preparation)
			{
				return;
			}

			var lookDirection = wishDirection;

			LookDirection = lookDirection;

			lookDirection.y = 0;
			var rot = Quaternion.LookRotation(lookDirection, Vector3.up);
			character.transform.rotation = rot;

			lookDirection = character.transform.forward * lookDirection.magnitude;
			LookDirection = new Vector3(lookDirection.x, LookDirection.y, lookDirection.z).normalized;
		}

		internal float StealthPoints { get; private set; }
		/// <summary>
		/// Turning stealth on hides the laser hit collider, so laser queries stop finding the
		/// avatar.
		/// </summary>
		internal bool InStealthMode
		{
			get => inStealthMode;
			private set
			{
				inStealthMode = value;
				laserHitColliderObj.gameObject.SetActive(!inStealthMode);
			}
		}

		/// <summary>
		/// Stamina ranges from 0 to 1. requiredStaminaRestore is set when it runs out and cleared
		/// in Update once it refills to minStaminaValueForAllowSprint.
		/// </summary>
		public float stamina = 1;
		public bool requiredStaminaRestore = false;

		/// <summary>
		/// SimpleMove applies gravity and moves only when this client simulates the transform. The
		/// animator receives the horizontal velocity projected onto the body's forward and right
		/// axes.
		/// </summary>
		private void Move()
		{
			if (isEnabledLocalTransformSimulation && characterController.enabled) {
				characterController.SimpleMove(Velocity);
			}

			var velocity = new Vector3(Velocity.x, 0, Velocity.z);
			float forward = Vector3.Dot(character.transform.forward, velocity);
			float right = Vector3.Dot(character.transform.right, velocity);
			animator.SetMovement(forward, right);
		}


		/// <summary>
		/// Only the client owning the avatar (peerId equal to the local avatar id) computes glide
		/// motion. Others only ease the body's rotation toward the wish direction. For the local
		/// player, sideways input turns WishDirection toward a perpendicular, Velocity.x holds
		/// forward input and Velocity.z holds sideways input. Rotation pivots 4 m above the body,
		/// under the canopy.
		/// </summary>
		private void ParachuteMove()
		{
			if (peerId == avatarManager.LocalAvatarId)
			{
				if (isLocalAvatar)
				{
					avatarManager.gameManager.HUD.moveJoystick.isToggled = false;
					float vert = Input.GetAxis("Vertical") + avatarManager.gameManager.HUD.moveJoystick.Vertical;
					float hor = Input.GetAxis("Horizontal") + avatarManager.gameManager.HUD.moveJoystick.Horizontal * 0.7f;
					if (hor > 0f)
					{
						WishDirection = Vector3.Slerp(WishDirection, Vector3.Cross(WishDirection, Vector3.down), hor * Time.deltaTime);
					}
					else if (hor < 0f)
					{
						WishDirection = Vector3.Slerp(WishDirection, Vector3.Cross(WishDirection, Vector3.up), -hor * Time.deltaTime);
					}
					Vector3 networkVelocity = Vector3.Lerp(Velocity, new Vector3(vert, 0f, hor), 3f * Time.deltaTime);
					NetworkVelocity = networkVelocity;
					Velocity = networkVelocity;
				}
				else if (IsBot)
				{
					var networkVelocity = new Vector3(WishDirection.x, 0f, WishDirection.z);
					NetworkVelocity = networkVelocity;
					Velocity = networkVelocity;
				}
				// Example: Velocity.x of 1 gives a glide of 2.475 and a sink of 2.0625, and -1
				// gives 0.825 and 1.2375.
				float glideSpeed = 1.65f + Velocity.x * 1.65f * 0.5f; //Скорость
				float sinkRate = 1.65f + Velocity.x * 1.65f * 0.25f; //Подъёмная сила
				Vector3 glideVelocity = WishDirection * glideSpeed + Vector3.down * sinkRate;

				if (IsBot)
				{
					// Transform.Translate with one vector moves in the character's local space.
					character.transform.Translate(glideVelocity * Time.deltaTime);
				}
				else if (isEnabledLocalTransformSimulation && characterController.enabled)
				{
					characterController.Move(glideVelocity * Time.deltaTime);
				}
				LookDirection = Vector3.Slerp(LookDirection, WishDirection, TurnSpeed * Time.deltaTime);
				// Roll is 7 times the signed angle between wish and look, clamped to ±30 degrees,
				// and pitch is 30 degrees per unit of forward input.
				float targetRoll = Mathf.Clamp(Vector3.SignedAngle(WishDirection, LookDirection, new Vector3(0f, 1f, 0f)) * 7f, -30f, 30f);
				float targetPitch = Velocity.x * 30f;
				Vector3 eulerAngles = character.transform.rotation.eulerAngles;
				character.transform.RotateAround(character.transform.position + new Vector3(0f, 4f, 0f),
					character.transform.right, Mathf.DeltaAngle(eulerAngles.x, targetPitch) * Time.deltaTime);
				character.transform.RotateAround(character.transform.position + new Vector3(0f, 4f, 0f),
					character.transform.up, Quaternion.LookRotation(LookDirection).eulerAngles.y - eulerAngles.y);
				character.transform.RotateAround(character.transform.position + new Vector3(0f, 4f, 0f),
					character.transform.forward, Mathf.DeltaAngle(eulerAngles.z, targetRoll) * Time.deltaTime);
			}
			else
			{
				float targetRoll = Mathf.Clamp(Vector3.SignedAngle(WishDirection, LookDirection, new Vector3(0f, 1f, 0f)) * 7f, -30f, 30f);
				float targetPitch = Velocity.x * 30f;
				Vector3 eulerAngles = character.transform.rotation.eulerAngles;
				character.transform.RotateAround(character.transform.position + new Vector3(0f, 4f, 0f),
					character.transform.right, Mathf.DeltaAngle(eulerAngles.x, targetPitch) * Time.deltaTime);
				character.transform.RotateAround(character.transform.position + new Vector3(0f, 4f, 0f),
					character.transform.up, Quaternion.LookRotation(LookDirection).eulerAngles.y - eulerAngles.y);
				character.transform.RotateAround(character.transform.position + new Vector3(0f, 4f, 0f),
					character.transform.forward, Mathf.DeltaAngle(eulerAngles.z, targetRoll) * Time.deltaTime);
				Quaternion rotation = Quaternion.LookRotation(WishDirection, Vector3.up);
				character.transform.rotation = rotation;
			}
			animator.SetMovementForce(Velocity.x, Velocity.z);
		}

		/// <summary>
		/// Plays the canopy's end animation and returns to Foot. The canopy object itself is
		/// detached and destroyed by Update once grounded.
		/// </summary>
		public void EndPara()
		{
			parachuteAnim.SetBool("End", true);
			animator.SetFootState(false);
			CurrentState = State.Foot;
		}
		internal float sprintBakedValue = 0f;
		internal float sprintBakedTime = 0f;
		/// <summary>
		/// Only remote avatars in stealth rustle their hiding zones, at random intervals between
		/// the settings' min and max, so a hidden enemy gives occasional visible hints.
		/// </summary>
		private void UpdateRandomBushEffects()
		{
			if (!InStealthMode || isLocalAvatar) {
				return;
			}
			delayBeforeRandomBushEffect -= Time.deltaTime;
			if (delayBeforeRandomBushEffect <= 0) {
				delayBeforeRandomBushEffect = UnityEngine.Random.Range(
					Settings.Instance.stealthSettings.minRandomBushEffectTime,
					Settings.Instance.stealthSettings.maxRandomBushEffectTime);

				for (int i = 0; i < stealthAvatarZones.Count; i++) {
					avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZones[i]);
				}
			}
		}

		/// <summary>
		/// Runs only for the local avatar and remote bots, at most once per
		/// stealthEnemyDirectCheckTime. A ray from 0.3 m above the feet along the wish direction
		/// that hits another character's collider rustles every zone that character hides in.
		/// </summary>
		private void CheckStealthEnemy()
		{
			if (!isLocalAvatar && !isRemoteBot) {
				return;
			}
			if (nextStealthEnemyDirectCheckTime > Time.time) {
				return;
			}
			nextStealthEnemyDirectCheckTime = Time.time + Settings.Instance.stealthSettings.stealthEnemyDirectCheckTime;
			if (Physics.Raycast(character.transform.position + new Vector3(0, 0.3f, 0), WishDirection, out var hitInfo,
				Settings.Instance.stealthSettings.maxStealthEnemyDirectCheckDistance, hitMask)) {
				Character enemyCharacter = hitInfo.transform.parent?.GetComponent<Character>();
				if (enemyCharacter == null) {
					return;
				}
				AvatarController enemyAvatarController = enemyCharacter.avatar;
				for (int i = 0; i < enemyAvatarController.stealthAvatarZones.Count; i++) {
					avatarManager.gameManager.BushManager.AddEffect(enemyAvatarController.stealthAvatarZones[i]);
				}
			}
		}

		/// <summary>
		/// The particles are detached to world space before consumableObject is destroyed in
		/// StopUsingConsumable, so the exhaust keeps playing. The rocket's handle is removed at
		/// once.
		/// </summary>
		private void PlayRocketEffects()
		{
			var handle = consumableObject.transform.Find("Handle");
			if (handle != null)
				UnityEngine.Object.Destroy(handle.gameObject);

			var particles = consumableObject.transform.Find("Particles");
			if (particles != null) {
				particles.SetParent(null, true);
				particles.gameObject.SetActive(true);
			}
			CameraShake.Shake(0.2f, 0.1f);
		}

		/// <summary>
		/// Overwrites the buff's amount and duration with the given values, unlike AddBuff, which
		/// stacks the amount.
		/// </summary>
		internal void SetBuffDuration(BuffType type, int remainingTicks, float period, float amount)
		{
			int buffId = (int)type;
			buffs[buffId].isActive = remainingTicks > 0;
			buffs[buffId].buffType = type;
			buffs[buffId].period = period;
			buffs[buffId].amount = amount;
			int lastTicks = buffs[buffId].remainingTicks;
			buffs[buffId].remainingTicks = remainingTicks;
			ShowBuffEffect(type, (int)amount, remainingTicks, lastTicks);
		}

		/// <summary>
		/// While kneeling only KneeStateRegen, Stun, Bleed and Burn are accepted. An inactive buff
		/// restarts from 0, and the amount stacks up to the larger of maxAmount and amount.
		/// Example: active at 10, adding 10 with a max of 25 gives 20, then 25.
		/// </summary>
		internal void AddBuff(BuffType type, int remainingTicks, float period, float amount, float maxAmount)
		{
			if (this.CurrentState == State.Knee &&
				!(BuffType.KneeStateRegen == type || BuffType.Stun == type ||
				BuffType.Bleed == type || BuffType.Burn == type)) {
				return;
			}

			int buffId = (int)type;
			if (!buffs[buffId].isActive) {
				buffs[buffId].amount = 0;
			}
			buffs[buffId].isActive = remainingTicks > 0;
			buffs[buffId].buffType = type;
			buffs[buffId].period = period;
			if (maxAmount < amount) {
				maxAmount = amount;
			}
			buffs[buffId].amount = Mathf.Min(buffs[buffId].amount + amount, maxAmount);
			int lastTicks = buffs[buffId].remainingTicks;
			buffs[buffId].remainingTicks = remainingTicks;
			ShowBuffEffect(type, (int)amount, remainingTicks, lastTicks);
		}

		/// <summary>
		/// For Bleed and Burn a falling tick count means a tick landed, and shows the amount as a
		/// damage-over-time label. A rising tick count means the buff was applied or refreshed, and
		/// plays its start effect by name.
		/// </summary>
		private void ShowBuffEffect(BuffType type, int amount, int remainingTicks, int lastRemainingTicks)
		{
			if (type == BuffType.Bleed || type == BuffType.Burn) {
				if (remainingTicks < lastRemainingTicks && (!isLocalAvatar || Visible)) {
					avatarManager.gameManager.EffectManager.CreateDotLabel(character.head.position, amount);
				}
			}
			if (remainingTicks > lastRemainingTicks) {
				avatarManager.gameManager.EffectManager.TryCreateEffect(type.ToString() + "Start", character.transform);
			}
		}

		internal BuffInfo GetBuffInfo(BuffType type)
		{
			return buffs[(int)type];
		}

		/// <summary>
		/// Shows nothing for a hidden remote avatar. The primary is loaded first because the muzzle
		/// and shell spawn points belong to its model.
		/// </summary>
		private void PlayShotEffects()
		{
			if (Visible || isLocalAvatar) {
				int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
				if (weaponId < 0) {
					return;
				}
				LoadWeapon(weaponId);

				animator.PlayShot();
				primaryWeapon.PlayShot();
				EffectManager em = avatarManager.gameManager.EffectManager;
				var pos = primaryWeapon.bulletSpawn.position;
				var rot = primaryWeapon.bulletSpawn.rotation;
				em.Emit(primaryWeapon.muzzleEffect, pos, rot, 1);
				em.Emit(primaryWeapon.shellEffect, primaryWeapon.shellSpawn.position, primaryWeapon.shellSpawn.rotation, 1);
			}
		}

		/// <summary>
		/// Advances the timed weapon state each frame from Weapon and Melee. Recoil recovers in
		/// every state, but timing runs only on foot. When a timed state reaches progress 1 it
		/// moves on: Reloading to ApplyReload, Preparation and SwitchPreparation to Ready,
		/// Disarmament to NotReady, and SwitchDisarment to ApplySwitch. NotReady hits the default
		/// case and returns.
		/// </summary>
		private void UpdateWeaponState()
		{
			if (weaponState != WeaponState.Reloading) {
				primaryWeapon.StopReloadingStartSound();
			}

			recoilController.Update();

			if (CurrentState != State.Foot) {
				return;
			}

			timeSinceWeaponStateStart += Time.deltaTime;
			float weaponStateDuration;
			switch (CurWeaponState) {
			case WeaponState.Ready:
			{
				weaponStateDuration = 0;

				int itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);

				// A pending consumable shot is fired here while Ready. The simulating client
				// computes the trajectory from the muzzle, and remote copies discard the request.
				if (consumableBulletLauncher.ReadyToLaunch) {
					var weaponData = (WeaponItemData)Settings.Instance.itemSettings.Items[itemId].data;
					LoadWeapon(itemId);
					Vector3 startPosition = character.weapon.position + character.transform.forward;
					if (primaryWeapon != null && primaryWeapon.bulletSpawn != null) {
						startPosition = primaryWeapon.bulletSpawn.position;
					}

					if (isLocalAvatar || (IsBot && !isRemoteBot)) {
						BulletTrajectory trajectory = weaponData.CalculateTrajectory(startPosition,
							consumableBulletLauncher.TargetOnPrepare);
						consumableBulletLauncher.Launch(trajectory);
					} else {
						// Drop data on remote avatars, it is not workable logic anyway.
						consumableBulletLauncher.Reset();
					}
					PlayShotEffects();
				}

				// The loaded look of the model follows available ammo and hides during a
				// consumable's after-use delay.
				bool enableWeaponModel = GetHasAmmo(itemId) && !consumableBulletLauncher.IsDelayAfterUse;
				primaryWeapon.SetLoaded(enableWeaponModel);
			}
			break;
			case WeaponState.Reloading:
				weaponStateDuration = attributes.GetCalculatedValue(AttributeType.WeaponReloadDuration);
				break;
			case WeaponState.Preparation:
				weaponStateDuration = attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
				break;
			case WeaponState.Disarmament:
				weaponStateDuration = attributes.GetCalculatedValue(AttributeType.WeaponDisarmamentTime);
				break;
			case WeaponState.SwitchDisarment:
				weaponStateDuration = attributes.GetCalculatedValue(AttributeType.WeaponDisarmamentTime);
				break;
			case WeaponState.SwitchPreparation:
				weaponStateDuration = attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
				break;
			default:
				return;
			}
			weaponStateProgress = Mathf.Clamp01(timeSinceWeaponStateStart / weaponStateDuration);
			if (weaponStateProgress == 1) {
				switch (CurWeaponState)
				{
				case WeaponState.Reloading:
					ApplyReload();
					break;

				case WeaponState.Preparation:
					CurWeaponState = WeaponState.Ready;
					break;
				case WeaponState.Disarmament:
					CurWeaponState = WeaponState.NotReady;
					break;

				case WeaponState.SwitchDisarment:
					ApplySwitch();
					break;
				case WeaponState.SwitchPreparation:
					CurWeaponState = WeaponState.Ready;
					break;
				}
			}
		}

		/// <summary>
		/// Moves min(step, reserve, free space) rounds. Example: clip 30 holding 12, reserve 10 and
		/// step 30 gives min(30, 10, 18) = 10, ending at 22 with an empty reserve, which returns to
		/// Ready. With one round per step the timer restarts for the next round until the clip is
		/// full or the reserve is empty.
		/// </summary>
		private void ApplyReload()
		{
			int itemId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int baseItemId = Settings.Instance.itemSettings.Items[itemId].baseItem;
			// Without a reserve entry the reload is cancelled instead of reading a missing key
			// below.
			if (!Inventory.ContainsKey(baseItemId)) {
				Debug.LogWarning("no clips in inventory");
				CancelReloadWeapon();
				return;
			}

			int reloadAmount = (int)attributes.GetCalculatedValue(AttributeType.ReloadAmmoAmount);
			int clipSize = (int)attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
			int reloadSize = Mathf.Min(new []{ reloadAmount, Inventory[baseItemId], clipSize - Clips[baseItemId]});
			currentShot = 0;
			Clips[baseItemId] += reloadSize;
			Inventory[baseItemId] -= reloadSize;
			primaryWeapon.PlayLoadBulletsSound();
			if (Clips[baseItemId] == clipSize || Inventory[baseItemId] == 0) {
				CurWeaponState = WeaponState.Ready;
				primaryWeapon.PlayReloadingFinished();
			} else if (TargetLocked) {
				// WE CAN STOP RELOADING HERE - RELOAD WILL TRY TO START AGAIN IN PROGRESS.
				CancelReloadWeapon();
			} else {
				weaponStateProgress = 0f;
				timeSinceWeaponStateStart = 0f;
			}

			if (InStealthMode) {
				avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
			}
		}

		/// <summary>
		/// The slots swap when the old weapon is fully lowered, and the new weapon is then raised
		/// through SwitchPreparation.
		/// </summary>
		private void ApplySwitch()
		{
			SwitchLogic();
			CurWeaponState = WeaponState.SwitchPreparation;
			if (InStealthMode) {
				avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
			}
		}

		/// <summary>
		/// Only the client whose local avatar id equals this peerId changes Equipment. The primary
		/// moves to the secondary slot and the secondary to the primary, with empty slots carried
		/// across. Example: primary 7 and secondary empty leaves primary empty and secondary 7.
		/// Attributes and models are then rebuilt.
		/// </summary>
		private void SwitchLogic()
		{
			if (avatarManager.LocalAvatarId != peerId) {
				return;
			}
			character.isPrimaryOnLeft = !character.isPrimaryOnLeft;
			int primaryWeaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			int secondaryWeaponId = Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
			if (primaryWeaponId < 0 && secondaryWeaponId < 0) {
				return;
			}
			if (secondaryWeaponId < 0) {
				Equipment.UnequipItem(EquipmentSlotType.PrimaryWeapon);
			} else {
				Equipment.EquipItem(secondaryWeaponId);
			}
			if (primaryWeaponId >= 0) {
				Equipment.EquipItem(primaryWeaponId, EquipmentSlotType.SecondaryWeapon);
			} else {
				Equipment.UnequipItem(EquipmentSlotType.SecondaryWeapon);
			}
			CalculateAttributes();
			ResetWeapon();
		}

		/// <summary>
		/// With the weapon already lowered the swap is immediate. Otherwise the weapon is lowered
		/// first and UpdateWeaponState finishes the swap.
		/// </summary>
		private void StartSwitch()
		{
			if (CurWeaponState == WeaponState.NotReady) {
				ApplySwitch();
			} else {
				CurWeaponState = WeaponState.SwitchDisarment;
			}
		}

		/// <summary>
		/// Kneeling holds the weapon down and finishing holds it up. Sprinting lowers a Ready
		/// weapon and not sprinting raises a lowered one. States already in transition are left to
		/// finish. Example: starting to sprint during Preparation reaches Ready, then begins
		/// Disarmament on the next frame.
		/// </summary>
		private void UpdateReadinessStatus()
		{
			switch (CurrentState) {
			case State.Knee:
				CurWeaponState = WeaponState.NotReady;
				return;
			case State.Finishing:
				CurWeaponState = WeaponState.Ready;
				return;
			}

			if (IsSprint) {
				if (CurWeaponState == WeaponState.Ready) {
					CurWeaponState = WeaponState.Disarmament;
				}
			}
			else
			{
				if (CurWeaponState == WeaponState.NotReady) {
					CurWeaponState = WeaponState.Preparation;
				}
			}
		}

		/// <summary>
		/// Switches the body, both weapons and any back-bag weapon models to transparent materials.
		/// SetCharacterOpacity and MakeCharacterOpaque below cover the same set of objects.
		/// </summary>
		private void MakeCharacterTransparent()
		{
			TransparencyManager.MakeTransparent(character.materials);

			TransparencyManager.MakeTransparent(primaryWeapon.materials);
			if (secondaryWeapon != null) {
				TransparencyManager.MakeTransparent(secondaryWeapon.materials);
			}

			var weaponBagLeft = character.WeaponOnBackLeft;
			if (weaponBagLeft) {
				TransparencyManager.MakeTransparent(weaponBagLeft.materials);
			}
			var weaponBagRight = character.WeaponOnBackRight;
			if (weaponBagRight) {
				TransparencyManager.MakeTransparent(weaponBagRight.materials);
			}
		}
		private void SetCharacterOpacity(float opacity)
		{
			TransparencyManager.SetOpacity(character.materials, opacity);

			TransparencyManager.SetOpacity(primaryWeapon.materials, opacity);
			if (secondaryWeapon != null) {
				TransparencyManager.SetOpacity(secondaryWeapon.materials, opacity);
			}

			var weaponBagLeft = character.WeaponOnBackLeft;
			if (weaponBagLeft) {
				TransparencyManager.SetOpacity(weaponBagLeft.materials, opacity);
			}
			var weaponBagRight = character.WeaponOnBackRight;
			if (weaponBagRight) {
				TransparencyManager.SetOpacity(weaponBagRight.materials, opacity);
			}
		}
		private void MakeCharacterOpaque()
		{
			TransparencyManager.MakeOpaque(character.materials);

			TransparencyManager.MakeOpaque(primaryWeapon.materials);
			if (secondaryWeapon != null) {
				TransparencyManager.MakeOpaque(secondaryWeapon.materials);
			}

			var weaponBagLeft = character.WeaponOnBackLeft;
			if (weaponBagLeft) {
				TransparencyManager.MakeOpaque(weaponBagLeft.materials);
			}
			var weaponBagRight = character.WeaponOnBackRight;
			if (weaponBagRight) {
				TransparencyManager.MakeOpaque(weaponBagRight.materials);
			}
		}

		/// <summary>
		/// Fades the local avatar toward transparencyInStealthZone while on foot and either in
		/// stealth or under the invisibility skill. Materials switch to transparent on the first
		/// frame out of 0. Otherwise it fades back, and on the frame it returns to 0 it switches to
		/// opaque and shows buff particles again. Example: an apply speed of 2 makes each fade last
		/// 0.5 s.
		/// </summary>
		private void UpdateStealthModeInvisible()
		{
			bool wasTransparent = false;
			if (isLocalAvatar && CurrentState == State.Foot) {
				if ((((invisible & (int)(InvisibleFlags.Skill)) != 0) || InStealthMode)) {
					if (characterTransparencyProgress.Equals(0f)) {
						MakeCharacterTransparent();
						DisableBuffEffects(false);
						isWeaponTransparent = true;
					}
					characterTransparencyProgress += Time.deltaTime * Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
					if (characterTransparencyProgress > 1f) {
						characterTransparencyProgress = 1f;
					}
					lastWeaponOpacity = Mathf.Lerp(1, Settings.Instance.playerSettings.transparencyInStealthZone, characterTransparencyProgress);
					SetCharacterOpacity(lastWeaponOpacity);
					return;
				}
			}

			wasTransparent = characterTransparencyProgress > 0f;
			characterTransparencyProgress -= Time.deltaTime * Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
			if (characterTransparencyProgress < 0f) {
				characterTransparencyProgress = 0f;
			} else {
				wasTransparent = false;
			}
			if (wasTransparent) {
				MakeCharacterOpaque();
				EnableBuffEffects();
				isWeaponTransparent = false;
				return;
			}
			lastWeaponOpacity = Mathf.Lerp(1, Settings.Instance.playerSettings.transparencyInStealthZone, characterTransparencyProgress);
			SetCharacterOpacity(lastWeaponOpacity);
		}

		/// <summary>
		/// Only the simulating client (the local avatar or its own bots) tracks stealth points.
		/// Reaching 0 leaves stealth.
		/// </summary>
		internal void DecreaseStealthPoints(float value)
		{
			if (isLocalAvatar || (IsBot && !isRemoteBot)) {
				StealthPoints -= value;
				if (StealthPoints <= 0) {
					StealthPoints = 0f;
					InStealthMode = false;
				}
			}
		}
		/// <summary>
		/// Applies the stealth state received for an avatar this client does not simulate.
		/// </summary>
		internal void SetRemoteStealthMode(bool value)
		{
			if (InStealthMode && !value) {
				// If someone entered stealth zone and already hiding but our
				// client didn't catched this event in the past, then need do
				// to grass animations
				for (int i = 0; i < stealthAvatarZones.Count; i++) {
					avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZones[i]);
				}
			}
			InStealthMode = value;
		}
		/// <summary>
		/// For simulated avatars, every fourth frame this checks other avatars on foot or kneeling
		/// within range whose forward ray hits this character, which drains points. Any living
		/// avatar within minDistanceToDetect drains the full maximum, ending stealth at once.
		/// Moving drains too. Standing still, undisturbed, in a hiding zone refills points, and
		/// reaching the maximum enters stealth.
		/// </summary>
		private void UpdateVisibilityInStealthZone()
		{
			if (isLocalAvatar || (IsBot && !isRemoteBot)) {
				if ((Time.frameCount % 4) == 0) {
					otherAvatarIsDirected = false;

					float maxCheckDistance = Settings.Instance.stealthSettings.maxStealthEnemyDirectCheckDistance;
					maxCheckDistance *= maxCheckDistance;
					foreach (AvatarController avatarController in avatarManager.avatars) {
						if (avatarController == this) {
							continue;
						}
						// Direct checks affect only foot state avatar and placed in a stealth zone one.
						if (avatarController.CurrentState != State.Foot && avatarController.CurrentState != State.Knee) {
							continue;
						}
						if ((character.transform.position - avatarController.character.transform.position).sqrMagnitude > maxCheckDistance) {
							continue;
						}

						if (Physics.Raycast(avatarController.character.transform.position + new Vector3(0, 0.3f, 0),
							avatarController.WishDirection, out var hitInfo,
							Settings.Instance.stealthSettings.maxStealthEnemyDirectCheckDistance, hitMask)) {
							var playerCharacter = hitInfo.transform.parent?.GetComponent<Character>();
							if (playerCharacter == character) {
								otherAvatarIsDirected = true;
								DecreaseStealthPoints(Settings.Instance.stealthSettings.decreaseStealthPointsCountPerSecByEnemyDirect * Time.deltaTime);
							}
						}
					}

					float m = Settings.Instance.stealthSettings.minDistanceToDetect;
					m *= m;
					otherAvatarIsNear = false;
					foreach (AvatarController avatarController in avatarManager.avatars) {
						if (avatarController == this || avatarController.CurrentState == State.Dead) {
							continue;
						}
						if ((avatarController.character.transform.position - character.transform.position).sqrMagnitude < m) {
							DecreaseStealthPoints(Settings.Instance.stealthSettings.maxStealthPoints);
							otherAvatarIsNear = true;
							break;
						}
					}
				}
				bool isMoving = Velocity.sqrMagnitude > 0.5f * 0.5f;
				if (isMoving) {
					DecreaseStealthPoints(Settings.Instance.stealthSettings.decreaseStealthPointsCountPerSecByMove * Time.deltaTime);
				}

				if (stealthAvatarZoneInvisibleInfluence > 0) {
					if (!isMoving && !otherAvatarIsNear && !otherAvatarIsDirected) {
						float psLastStealth = StealthPoints;
						StealthPoints += Settings.Instance.stealthSettings.stealthPointIncreaseSpeed * Time.deltaTime;
						if (StealthPoints >= Settings.Instance.stealthSettings.maxStealthPoints) {
							StealthPoints = Settings.Instance.stealthSettings.maxStealthPoints;
							InStealthMode = true;
							// psLastStealth keeps the bush event to the first frame stealth is
							// reached, not every frame at full points.
							if (isLocalAvatar && psLastStealth != StealthPoints) {
								avatarManager.gameManager.gameEventManager.HidInTheBushes();
							}
						}
					}
				} else {
					// Not in bush now and not in stealth mode, then we don't need in effects
					// (but if we are in stealth mode!), so desync seem to be not critical at first:
					StealthPoints = 0f;
					if (InStealthMode) {
						for (int i = 0; i < stealthAvatarZones.Count; i++) {
							avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZones[i]);
						}
					}
					InStealthMode = false;
				}
			}

			// For every avatar, turning at least minRotationDiffForNoise degrees in one frame
			// while in stealth makes noise, at most once every 0.3 s.
			float currentRotation = character.transform.rotation.eulerAngles.y;
			bool minRotationDiff = Mathf.Abs(Mathf.DeltaAngle(lastRotation, currentRotation)) >= Settings.Instance.stealthSettings.minRotationDiffForNoise;
			lastRotation = currentRotation;
			delayBeforeNextStealthNoise -= Time.deltaTime;
			if ((delayBeforeNextStealthNoise <= 0) & minRotationDiff && InStealthMode) {
				delayBeforeNextStealthNoise = 0.3f;
				if (InStealthMode) {
					avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
				}
			}
			// Only remote avatars are hidden by the stealth zone flag, so the local player never
			// hides their own model.
			SetInvisibleFlag(InvisibleFlags.StealthZone, !isLocalAvatar && InStealthMode);
		}

		/// <summary>
		/// Pooled buff effect objects, indexed like buffs and returned to the pool 0.7 s after
		/// their buff ends.
		/// </summary>
		private EffectManager.Effect[] buffEffects = new EffectManager.Effect[16];
		internal readonly HashSet<int> markedAvatars = new HashSet<int>();
		/// <summary>
		/// UpdateSkillHitData adds AbilityHit stacks only when the value received differs from this
		/// one.
		/// </summary>
		private int skillHitData = -1;
		/// <summary>
		/// The per-frame update. Shared bookkeeping runs first: visibility checker, distance
		/// travelled, crouch and stamina, parachute cleanup, local buff timers, audibility, hit
		/// colliders, noise, stealth fade, readiness, buff-driven modifiers, stun, and buff
		/// effects. The state-specific branch runs last and may return early from Finishing.
		/// </summary>
		internal void Update()
		{
			// The ground shadow stays hidden as long as a parachute object exists.
			shadow.SetActive(parachuteAnim == null);

			UpdateRandomBushEffects();

			visibleBehaviour.transform.position = character.transform.position + new Vector3(0, EyeHeight, 0);

			// Distance is summed on the horizontal plane and only on foot. lastPos is still
			// updated in other states, so leaving a vehicle adds no jump.
			if (CurrentState == State.Foot) {
				DistanceTraveled += Utility.DistanceXZ(lastPos, character.transform.position);
				lastPos = character.transform.position;
			} else {
				this.lastPos = character.transform.position;
			}

			if (Settings.Instance.playerSettings.showDebugCircles) {
				if (isLocalAvatar) {
					autoAimSphere.gameObject.SetActive(false);
					autoShootSphere.gameObject.SetActive(false);
				} else {
					autoAimSphere.Rotate(0f, 180f * Time.deltaTime, 0f);
					autoShootSphere.Rotate(0f, -180f * Time.deltaTime, 0f);
					autoAimSphere.localScale = Vector3.one * GetAvatarNewAutoAimMaxAngle() * 2f;
					autoShootSphere.localScale = Vector3.one * GetAvatarNewAutoAimShootAngle() * 2f;
				}
			}

			// Remote avatars have no separate aim input, so they shoot along their wish direction.
			if (!isLocalAvatar) {
				ShotDirection = WishDirection;
			}

			// Progress values for transitions of smooth movement
			if (FootState == FootState.Crouch) {
				// Crouch progress changes by 4 per second, so a full crouch or stand transition
				// takes 0.25 s. It is clamped to [0, 1].
				CrouchProgress += Time.deltaTime * 4;
				if (CrouchProgress > 1) {
					CrouchProgress = 1;
				}
			} else {
				CrouchProgress -= Time.deltaTime * 4;
				if (CrouchProgress < 0) {
					CrouchProgress = 0;
				}
			}
							
			// The local avatar drains stamina so that full stamina lasts sprintBakedTime seconds.
			// Remote avatars use the settings multiplier. When sprinting stops, stamina refills
			// regardless of owner.
			if (IsSprint) {
				if (isLocalAvatar) {
					stamina -= Time.deltaTime * (1f / sprintBakedTime);
				} else {
					stamina -= Time.deltaTime * Settings.Instance.playerSettings.staminaDecreaseMultiplier;
				}
				if (stamina < 0) {
					stamina = 0f;
					requiredStaminaRestore = true;
				}
			} else {
				stamina += Time.deltaTime * Settings.Instance.playerSettings.staminaIncreaseMultiplier;
				if (stamina > 1) {
					stamina = 1f;
				}

				if (stamina >= Settings.Instance.playerSettings.minStaminaValueForAllowSprint) {
					requiredStaminaRestore = false;
				}
			}

			// Once the avatar is grounded (or is a bot with its agent running) after the Parachute
			// state, the canopy is detached in place, its lines are reattached to itself, and it
			// is destroyed after 2 s.
			if (parachuteAnim != null && CurrentState != State.Parachute) {
				if ((IsBot && navMeshAgent.enabled) || characterController.isGrounded) {
					if (parachuteAnim.transform.parent != null) {
						parachuteAnim.transform.SetParent(null, true);
						parachuteAnim.transform.Find("line_hand1").GetComponent<LineIK>().end = parachuteAnim.transform;
						parachuteAnim.transform.Find("line_hand2").GetComponent<LineIK>().end = parachuteAnim.transform;
						UnityEngine.Object.Destroy(parachuteAnim.gameObject, 2);
						parachuteAnim = null;
					}
				}
			}

			meleeHitTimer += Time.deltaTime;
			// activeTimer counts down only while below 500, so a larger value keeps a stack from
			// expiring. Stacks are cleared when it goes negative.
			for (int i = 0; i < LocalBuffs.Count; ++i) {
				if (LocalBuffs[i] != null) {
					bool isActive = LocalBuffs[i].count > 0;
					if (LocalBuffs[i].activeTimer < 500) {
						LocalBuffs[i].activeTimer -= Time.deltaTime;
					}
					LocalBuffs[i].cooldownTimer -= Time.deltaTime;

					if (isActive && LocalBuffs[i].activeTimer < 0) {
						LocalBuffs[i].count = 0;
					}
				}
			}

			if (isLocalAvatar && Input.GetKeyDown(KeyCode.V) &&
				CurrentState != State.InVehicle) {
				var vehicle = avatarManager.gameManager.VehicleManager.vehicles.Values.
					FirstOrDefault(v => v.GetSeat(1).avatarId == 0);
				if (vehicle != null) {
					if (Vector3.Distance(vehicle.gameObject.transform.position, character.transform.position) <= 10)
						avatarManager.gameManager.VehicleManager.DestroyVehicle(vehicle.Id);
					else EnterInVehicle(vehicle);
				}
			}

			// Ambush can only start while hidden. When not hidden its cooldown is held full and
			// kneeling clears its stacks. While hidden it gains stacks as the cooldown allows, and
			// its active timer is held full so they do not expire.
			if (isLocalAvatar) {
				if (!Hidden) {
					var localBuff = LocalBuffs[(int)LocalBuffType.Ambush];
					if (localBuff != null) {
						localBuff.cooldownTimer = localBuff.cooldown;
						if (CurrentState == State.Knee) {
							localBuff.count = 0;
						}
					}
				}
				else {
					AddLocalBuff(LocalBuffType.Ambush);
					var localBuff = LocalBuffs[(int)LocalBuffType.Ambush];
					if (localBuff != null)
					{
						localBuff.activeTimer = localBuff.activeTime;
					}
				}
			}

			if (drone != null) {
				drone.IsDroneActive = buffs[(int)BuffType.Drone].isActive;
			}

			// prevState is kept only for this frame-to-frame comparison, separate from the
			// lastState set by CurrentState.
			bool stateChanged = prevState != CurrentState;
			State stateBefore = prevState;
			prevState = CurrentState;

			// Moving inside an audibility zone or firing makes the avatar audible, unless the
			// Invisibility buff is active.
			Audible = (Velocity != Vector3.zero && AudibilityZone != Client.MonoBehaviours.AudibilityZone.Kind.None || (Buttons & Buttons.Fire) != 0) && !buffs[(int)BuffType.Invisibility].isActive;

			// A local change from Knee to Foot notifies the game manager.
			if (isLocalAvatar && stateChanged && stateBefore == State.Knee && currentState == State.Foot) {
				avatarManager.gameManager.LocalPlayerStandup();
			}

			// The knee hit collider replaces the standing one while kneeling.
			if (currentState != State.Dead && stateChanged) {
				character.transform.Find("HitCollider").gameObject.SetActive(!(CurrentState == State.Knee));
				character.transform.Find("HitColliderKnee").gameObject.SetActive((CurrentState == State.Knee));
			}

			// A hidden remote avatar moving faster than 1 unit per second may make run or crouch
			// noise. Each recheck period rolls the settings' chance out of 100.
			if (!isLocalAvatar) {
				// "Running/walking we make noise"
				var vec = Velocity;
				if (vec.sqrMagnitude < 1f) {
					moveNoiseRecheckTime = 0;
				} else {
					moveNoiseRecheckTime += Time.deltaTime;
					if (moveNoiseRecheckTime >= (FootState == FootState.Normal
						? Settings.Instance.audibilitySettings.runNoiseRecheckTime
						: Settings.Instance.audibilitySettings.crouchNoiseRecheckTime)) {
						moveNoiseRecheckTime = 0;
						if (!Visible) {
							if (UnityEngine.Random.Range(0f, 100f) <= (FootState == FootState.Normal
								? Settings.Instance.audibilitySettings.runNoiseChance
								: Settings.Instance.audibilitySettings.crouchNoiseChance)) {
								avatarManager.gameManager.AudibilityManager.AddNoise((FootState == FootState.Normal)
									? AudibilityManager.NoiseType.Run
									: AudibilityManager.NoiseType.Crouch,
									character.transform.position, false);
							}
						}
					}
				}
			}

			UpdateStealthModeInvisible();
			UpdateReadinessStatus();

			// Speed buffs are rebuilt each frame into velocityModifier. Slow, Speed, Withdraw and
			// Coward amounts are percentages of speed, and the Drone amount is a plain fraction.
			// Example: speed 5 with a 20 Slow gives -1.
			UpdatePlayerVelocity();
			velocityModifier.value = 0;
			if (buffs[(int)BuffType.Slow].isActive) {
				velocityModifier.value -= attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * (buffs[(int)BuffType.Slow].amount * .01f);
			}
			if (buffs[(int)BuffType.Speed].isActive) {
				velocityModifier.value += attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * (buffs[(int)BuffType.Speed].amount * .01f);
			}
			if (buffs[(int)BuffType.Drone].isActive) {
				velocityModifier.value -= attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * buffs[(int)BuffType.Drone].amount;
			}
			if (LocalBuffs[(int)LocalBuffType.Withdraw] != null && LocalBuffs[(int)LocalBuffType.Withdraw].count > 0) {
				velocityModifier.value += attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * LocalBuffs[(int)LocalBuffType.Withdraw].amount * 0.01f;
			}
			if (LocalBuffs[(int)LocalBuffType.Coward] != null && LocalBuffs[(int)LocalBuffType.Coward].count > 0) {
				velocityModifier.value += attributes.GetCalculatedValue(AttributeType.PlayerVelocity) * LocalBuffs[(int)LocalBuffType.Coward].amount * 0.01f;
			}

			// actRes is a fractional damage bonus and protRes a protection bonus. Example: Evolve
			// with amount 5 and 2 stacks adds 0.1 damage and 0.06 protection. The damage bonus
			// scales base damage without the smart modifier, so it does not compound.
			float actRes = 0.0f;
			float protRes = 0.0f;
			if (buffs[(int)BuffType.DamageReduction].isActive) {
				actRes += buffs[(int)BuffType.DamageReduction].amount;
			}
			if (buffs[(int)BuffType.Berserk].isActive) {
				actRes += buffs[(int)BuffType.Berserk].amount;
			}
			if (LocalBuffs[(int)LocalBuffType.Ambush] != null) {
				var localBuff = LocalBuffs[(int)LocalBuffType.Ambush];
				if (LocalBuffs[(int)LocalBuffType.Ambush].count > 0) {
					actRes += localBuff.amount * localBuff.count * 0.01f;
				}
			}
			if (LocalBuffs[(int)LocalBuffType.Evolve] != null) {
				var localBuff = LocalBuffs[(int)LocalBuffType.Evolve];
				if (LocalBuffs[(int)LocalBuffType.Evolve].count > 0) {
					actRes += localBuff.amount * localBuff.count * 0.01f;
					protRes += localBuff.amount * localBuff.count * 0.006f;
				}
			}
			damageModifier.value = attributes.GetCalculatedValueWithoutSmartModifier(AttributeType.WeaponBulletDamage) * actRes;
			protectionModifier.value = protRes;

			// play effect visual debuffs
			if (buffs[(int)BuffType.Bleed].isActive && lastBleedTime < Time.time) {
				// While Bleed or Burn is active a blood effect plays once per buff period.
				lastBleedTime = Time.time + buffs[(int)BuffType.Bleed].period;
				avatarManager.gameManager.EffectManager.EmitFromPool(
					"Meat",
					character.transform.localPosition,
					new Quaternion(0.70710677f, 0, 0, 0.70710677f));
			}
			if (buffs[(int)BuffType.Burn].isActive && lastBurnTime < Time.time) {
				lastBurnTime = Time.time + buffs[(int)BuffType.Burn].period;
				avatarManager.gameManager.EffectManager.EmitFromPool(
					"Meat",
					character.transform.localPosition,
					new Quaternion(0.70710677f, 0, 0, 0.70710677f));
			}

			// Stun is handled only outside Dead and Finishing. During a consumable it is handled
			// unless the consumable gives Berserk.
			bool disableControl = CurrentState != State.Dead && CurrentState != State.Finishing;
			if (CurrentState == State.UsingConsumable) {
				disableControl = Settings.Instance.itemSettings.Items[chosenConsumable].data.buff != BuffType.Berserk;
			}
			if (buffs[(int)BuffType.Shield].isActive &&
				character.boundingSphere.layer == boundingLayer) {
				character.boundingSphere.layer = shieldLayer;
			} else if (!buffs[(int)BuffType.Shield].isActive &&
				character.boundingSphere.layer == shieldLayer) {
				character.boundingSphere.layer = boundingLayer;
			}
			// An active Stun buff puts the avatar in Stunned. When it ends, the state written
			// directly goes back to the one before the stun, then to Knee if the knee buff is
			// still active or to Foot.
			if (disableControl) {
				if (buffs[(int)BuffType.Stun].isActive) {
					CurrentState = State.Stunned;
				} else {
					if (CurrentState == State.Stunned) {
						currentState = lastState;
						if (HasKneeStateBuff)
							SetKneeState();
						else {
							RiseFromKnees();
							CurrentState = State.Foot;
						}
					}
				}
			}

			// The local HUD shows the stun and allows consumables only on foot or kneeling.
			if (isLocalAvatar) {
				avatarManager.gameManager.HUD.consumables.SetStunned(CurrentState == State.Stunned);
				avatarManager.gameManager.HUD.consumables.SetEnabled(CurrentState == State.Foot ||
					CurrentState == State.Knee);
			}

			// Buff effects: an active buff pops an effect from the pool when visible and parents
			// it to the head (Stun), the ground (KneeStateRegen), the body (Drone) or the effect
			// anchor. A buff reactivated while its effect is still held replays it. The first
			// inactive frame stops emission, and 0.7 s later the effect returns to the pool.
			for (int i = 0; i < buffs.Count; ++i) {
				if (buffs[i] != null) {
					if (buffs[i].isActive && currentState != State.Dead) {
						if (buffEffects[i].transform == null) {
							if (Visible) {
								avatarManager.gameManager.EffectManager.PopEffect((BuffType)i,
									out buffEffects[i].transform, out buffEffects[i].particleSystems, out buffEffects[i].audioSource);
								if (buffEffects[i].transform != null) {
									if (i == (int)BuffType.Stun) {
										buffEffects[i].transform.SetParent(character.head.GetChild(0), false);
									} else if (i == (int)BuffType.KneeStateRegen) {
										buffEffects[i].transform.SetParent(character.transform);
										var pos = character.transform.position;
										pos.y = 0.1f;
										buffEffects[i].transform.position = pos;
									} else if (i == (int)BuffType.Drone) {
										buffEffects[i].transform.SetParent(character.transform);
										buffEffects[i].transform.position = character.transform.position + Vector3.up * 0.2f;
									} else {
										buffEffects[i].transform.SetParent(character.effectTransform, false);
										buffEffects[i].transform.localPosition = Vector3.zero;
									}

									buffEffects[i].transform.gameObject.SetActive(true);
								}
							}
						} else if (buffs[i].inactiveTime != 0 &&
							buffEffects[i].particleSystems != null &&
							Visible) {
							for (int j = 0; j < buffEffects[i].particleSystems.Length; ++j) {
								buffEffects[i].particleSystems[j].Play();
							}
						}

						buffs[i].inactiveTime = 0;
					}
					else {
						if (buffs[i].inactiveTime == 0 && buffEffects[i].particleSystems != null) {
							for (int j = 0; j < buffEffects[i].particleSystems.Length; ++j) {
								buffEffects[i].particleSystems[j].Stop();
							}
						}
						buffs[i].inactiveTime += Time.deltaTime;

						if (buffEffects[i].transform != null && buffs[i].inactiveTime > 0.7f) {
							avatarManager.gameManager.EffectManager.PushEffect((BuffType)i, buffEffects[i].transform,
								buffEffects[i].particleSystems, buffEffects[i].audioSource);
							buffEffects[i].transform = null;
							buffEffects[i].particleSystems = null;
						}
					}
				}
			}

			// The Invisibility buff sets the Skill bit. The local avatar ignores that bit for its
			// own visibility.
			SetInvisibleFlag(InvisibleFlags.Skill, buffs[(int)BuffType.Invisibility].isActive);

			// The state branch runs after all shared bookkeeping.
			switch (CurrentState) {
			case State.Finishing:

				// A missing or dead opponent ends the finishing move early. The return skips the
				// rest of this frame's update.
				if (finishingStateInfo.opponent == null || finishingStateInfo.opponent.character == null ||
				    finishingStateInfo.opponent.CurrentState == State.Dead) {
					CancelFinishing();
					return;
				}

				// cancel WASD
				Buttons &= ~Buttons.Forward;
				Buttons &= ~Buttons.Backward;
				
				if (!finishingStateInfo.isKiller)
					animator.SetMovement(0, 0);

				// Both sides lock the camera on the opponent during the move. The victim's camera
				// is turned 180 degrees and centred on itself.
				finishingStateInfo.stateTime += Time.deltaTime;

				if (isLocalAvatar) {
					float cameraAngle = finishingStateInfo.targetRotation.eulerAngles.y + finishingStateInfo.cameraAngle;
					Vector3 opponentPos = finishingStateInfo.opponent.character.transform.position;
					if (!finishingStateInfo.isKiller) {
						cameraAngle += 180;
						opponentPos = character.transform.position;
					}
					avatarManager.gameManager.CameraController.StartFinishing(cameraAngle, opponentPos);
				}

				animator.SetFinishingState();

				// The killer first walks to the start pose facing the victim. After 3 s of
				// finishing it is placed at the path end, so a blocked path cannot stall the move.
				if (finishingStateInfo.isTargetPosition == false) {
					// rotate to victim
					Vector3 targetDirection = finishingStateInfo.opponent.character.transform.position -
						character.transform.position;
					targetDirection.y = 0.0f;

					Quaternion targetRotation = Quaternion.LookRotation(targetDirection);
					character.transform.rotation = Quaternion.Slerp(character.transform.rotation, targetRotation, Time.deltaTime * 10);

					float forward = Vector3.Dot(navMeshAgent.velocity, character.transform.forward);
					float right = Vector3.Dot(navMeshAgent.velocity, character.transform.right);
					animator.SetMovement(forward, right);
					// teleport after the path ends
					if (finishingStateInfo.stateTime > 3.0f && finishingStateInfo.isTargetPosition == false) {
						character.transform.position = navMeshAgent.pathEndPosition;
					}

					finishingStateInfo.isTargetPosition = (character.transform.position == navMeshAgent.pathEndPosition);
					navMeshAgent.enabled = true;
					navMeshAgent.isStopped = false;
					animator.SetWeaponType(finishingStateInfo.weaponType);
				} else {
					// play
					if (finishingStateInfo.animStarted == false && finishingStateInfo.isKiller) {
						// On arrival the killer turns toward the start rotation until within 15
						// degrees. It then snaps into place and starts both animations, at the
						// danger speed if an attacker is within dangerCheckRadius and at 1
						// otherwise.
						if (!IsBot) {
							navMeshAgent.enabled = false;
						}
						animator.SetMovement(0, 0);
						if (Math.Abs(character.transform.eulerAngles.y - finishingStateInfo.targetRotation.eulerAngles.y) > 15) {
							character.transform.rotation = Quaternion.Lerp(character.transform.rotation, finishingStateInfo.targetRotation, Time.deltaTime * 10);
						} else {
							character.transform.SetPositionAndRotation(finishingStateInfo.targetPosition, finishingStateInfo.targetRotation);

							float speed;
							if (avatarManager.CheckAttackingAvatar(character.transform.position, Settings.Instance.kneeStateSettings.dangerCheckRadius, out _)) {
								speed = Settings.Instance.kneeStateSettings.finishingSpeedOnDanger;
							} else {
								speed = 1.0f;
							}

							finishingStateInfo.CorrectInfoBySpeed(speed);

							character.transform.rotation = finishingStateInfo.targetRotation;
							animator.PlayFinishAnim(true, CharacterType, finishingStateInfo.weaponType, speed, finishingStateInfo.universalAnim);
							animator.ApplyRootMotion = true;
							finishingStateInfo.opponent.PlayFinishingDeath(CharacterType, finishingStateInfo.weaponType, speed);

							// The weapon is hidden only for BigGuy and Scout in the rifle-specific
							// animation. The universal animation uses the melee weapon.
							WeaponVisible = (finishingStateInfo.universalAnim ||
								!(CharacterType == CharacterType.BigGuy || CharacterType == CharacterType.Scout) ||
								finishingStateInfo.weaponType != FinishingAnimWeapon.Rifle);

							if (finishingStateInfo.universalAnim) {
								LoadWeapon(Equipment.PeekItem(EquipmentSlotType.MeleeWeapon));
								animator.SetWeaponType(Client.Game.Items.WeaponType.Machete);
							} else {
								LoadCurrentWeapon();
								animator.SetWeaponType(finishingStateInfo.weaponType);
							}

							finishingStateInfo.animStarted = true;
							finishingStateInfo.animFinishTime = Time.time + finishingStateInfo.animLength;
						}
					}

					// finish
					if (finishingStateInfo.animStarted && Time.time >= finishingStateInfo.animFinishTime) {
						// When the animation ends the killer restores control and its weapon, and
						// the simulating client asks the server to apply the finishing hit.
						animator.ApplyRootMotion = false;

						if (finishingStateInfo.isKiller) {
							WishDirection = character.transform.forward;
							CanFinishEnemy = null;
							CurrentState = (HasKneeStateBuff) ? State.Knee : State.Foot;
							Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, false);
							WeaponVisible = true;
							LoadCurrentWeapon();

							// ApplyFinishingDamageOnClients
							AvatarController victim = finishingStateInfo.opponent;
							if (isLocalAvatar || peerId == avatarManager.LocalAvatarId) {
								avatarManager.gameManager.RequestFinishingHit(id, victim.id);
							}
						} else {
							// If the victim is still in Finishing more than 2 s after its
							// animation ended, the victim side sends the finishing hit request
							// itself.
							if (Time.time - finishingStateInfo.animFinishTime > 2.0f) {
								avatarManager.gameManager.RequestFinishingHit(finishingStateInfo.opponent.id, id);
							}
						}
					}
				}
				
				break;

			case State.Foot:
				CheckStealthEnemy();

				// On foot, nothing moves, turns or fires while avatarStoppedTime has not passed.
				animator.SetFootState(FootState == FootState.Crouch);

				if (Time.time < avatarStoppedTime) {
					break;
				}

				Move();
				Look();

				// check melee
				bool isCanFinish = CanFinishEnemy != null && CanFinishEnemy.CurrentState == State.Knee &&
				                   CanFinishEnemy.character != null;
				// Melee mode follows the Melee button, but once it is on it stays for at least 0.9
				// s. A finishing opportunity forces it off. Each change recomputes attributes and
				// reloads models because equipment modifiers depend on IsMeleeHit.
				bool validMeleeState = (Buttons & Buttons.Melee) != 0;
				bool cantChangeMelee = IsMeleeHit && meleeHitTimer < 0.9f;
				if (isCanFinish || validMeleeState != IsMeleeHit && !cantChangeMelee) {
					meleeHitTimer = 0f;
					IsMeleeHit = isCanFinish ? false : validMeleeState;
					CalculateAttributes();
					ResetWeapon(true);
				}
				weaponVisible = true;

				// A kneeling enemy in reach takes priority over firing and starts the finishing
				// move.
				if (isCanFinish) {
					FinishingKiller(CanFinishEnemy);
				} else {
					if (!IsMeleeHit && Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) >= 0) {
						Weapon();
					} else {
						Melee();
					}
				}

				UpdateVisibilityInStealthZone();
				break;

			// In a vehicle the body is pinned to the seat with weapons hidden, and stealth zone
			// hiding is dropped.
			case State.InVehicle:
				WeaponVisible = false;
				animator.SetInVehicleState();
				UpdateInVehicle();
				SetInvisibleFlag(InvisibleFlags.StealthZone, false);
				break;

			case State.UsingConsumable:
				UpdateVisibilityInStealthZone();
				CheckStealthEnemy();
				Move();
				ConsumableItemData itemData = (ConsumableItemData)Settings.Instance.itemSettings.Items[chosenConsumable].data;
				// Consumables aimed away from self turn the body. Direction targets face the wish
				// direction at once. Other targets turn from the look direction to the wish
				// direction over min(use time, 0.5 s). Example: with a 1 s use, the body is
				// halfway turned at 0.25 s.
				if (itemData.target != ConsumableTarget.Self) {
					float looktime = Mathf.Min(consumableUseEndTime - consumableUseStartTime, 0.5f);
					float lpc = Mathf.Min(1, (avatarManager.gameManager.GameTime - consumableUseStartTime) / looktime);
					if (lpc > 1) {
						lpc = 1;
					}
					Vector3 direction;
					if (itemData.target == ConsumableTarget.Direction) {
						direction = WishDirection;
					} else {
						direction = Vector3.Slerp(LookDirection, WishDirection, lpc);
					}
					character.transform.localRotation = Quaternion.LookRotation(direction);
				}

				// On the frame the consumable state begins, the use animation and the item's
				// prefab start. Weapons are shown only for a Roll. Remote avatars show a direction
				// line for items flagged showEnemyDirectionLine.
				if (stateChanged) {
					animator.SetUsingConsumableState(itemData.animationType);
					WeaponVisible = itemData.animationType == ConsumableAnimationType.Roll;
					var prefab = Resources.Load<GameObject>("Prefabs/Consumables/" + itemData.name);
					if (prefab != null) {
						consumableObject =
							UnityEngine.Object.Instantiate(prefab, character.weapon);
					}

					if (itemData.showEnemyDirectionLine && !isLocalAvatar) {
						consumableEnemyDirectionLine =
							UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/RocketEnemyZone"),
								character.transform, false);
					}

					DecreaseStealthPoints(itemData.usageStealthPointDecrease);
				}

				// When the use time ends the effect is applied once. The local player spends the
				// item, or records the skill, and starts its HUD cooldown. Items with
				// DelayAfterUsage stay in this state for that delay, and the second pass through
				// this block ends the state.
				if (consumableUseEndTime <= avatarManager.gameManager.GameTime) {
					LookDirection = WishDirection;
					ConsumableItemData consumable = ((ConsumableItemData)Settings.Instance.itemSettings.Items[chosenConsumable].data);
					if (consumable.usageNoiseInStealthMode && InStealthMode) {
						avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
					}
					if (!delayAfterUsage) {
						if (isLocalAvatar) {
							avatarManager.gameManager.SendAnalyticsUseConsumable(consumable);
							if (!consumable.Skill) {
								Inventory[chosenConsumable]--;
							} else {
								avatarManager.gameManager.gameEventManager.SkillUsed(consumable.name);
							}
							float cooldown = 0f;
							if (GetItemModifier(chosenConsumable, out ItemModifier itemModifier1)) {
								cooldown = itemModifier1.cooldown;
							}
							avatarManager.gameManager.HUD.consumables.SetCooldown(chosenConsumable, cooldown);
						}

						if (consumable.DelayAfterUsage > 0) {
							consumableUseEndTime = avatarManager.gameManager.GameTime + consumable.DelayAfterUsage;
							delayAfterUsage = true;

							if (consumable.name == "Rocket") {
								PlayRocketEffects();
							}
						} else {
							StopUsingConsumable();
						}
					} else {
						StopUsingConsumable();
					}

					// A Gush item switches straight to the Gush state, lasting EffectDuration past
					// the end of use.
					if (consumable.effect == ConsumableEffect.Gush) {
						ApplyGush(chosenConsumable, consumableUseEndTime + consumable.EffectDuration);
					}

					// Self-target items apply on the simulating side. Own bots heal directly.
					// Healing buffs are requested from the server by the local player, including
					// any buff from the item's modifier, or set directly on bots. Damage items
					// request an explosion centred on the user and also apply it to bots.
					if (consumable.target == ConsumableTarget.Self) {
						if (isLocalAvatar || IsBot) {
							if (IsBot && peerId == avatarManager.LocalAvatarId) {
								if (consumable.effect == ConsumableEffect.Healing) {
									var newHp = Health + (int)consumable.EffectHealth;
									Health = Mathf.Clamp(newHp, 0, MaxHealth);
								}
							}

							if (consumable.buff != BuffType.None && consumable.effect == ConsumableEffect.Healing) {
								if (isLocalAvatar) {
									avatarManager.gameManager.RequestApplyBuff(chosenConsumable);
									if (GetItemModifier(chosenConsumable, out ItemModifier itemModifier2)) {
										if (itemModifier2.buff != BuffType.None) {
											avatarManager.gameManager.RequestApplyBuff(itemModifier2.item);
										}
									}
								} else if (IsBot) {
									SetBuffDuration(consumable.buff, consumable.buffTicks, consumable.buffPeriod, consumable.buffAmount);
								}
							} else if (consumable.effect == ConsumableEffect.Damage) {
								avatarManager.gameManager.RequestExplosion(id, chosenConsumable, character.transform.localPosition,
									consumable.EffectRadius, (int)consumable.EffectHealth,
									id, consumable.buff != BuffType.None);

								avatarManager.gameManager.BotManager.ExplodeBots(
									id,
									character.transform.localPosition,
									consumable.EffectRadius,
									chosenConsumable,
									(int)consumable.EffectHealth,
									consumable.buff,
									consumable.buffAmount,
									consumable.buffPeriod,
									consumable.buffTicks,
									consumable.buffMaxAmount);
							}
						}
					}

					// Directional damage items without a projectile fire an instant bow-type hit
					// along ShotDirection.
					if (consumable.target == ConsumableTarget.Direction && consumable.effect == ConsumableEffect.Damage && consumable.Projectile == false) {
						Shoot(chosenConsumable, (int)consumable.EffectHealth, consumable.ReachDistance,
							character.center.transform.position, HitType.Bow);
						animator.WeaponState = CurWeaponState;
					}

					if (consumable.target == ConsumableTarget.Self &&
						consumable.effect == ConsumableEffect.Drone && isLocalAvatar) {
						avatarManager.gameManager.RequestApplyBuff(chosenConsumable);
					}

					// A consumable queued while this one was in use is dropped.
					pendingConsumable = -1;
				}

				break;

			// Dash and Roll end on the game clock at dashEndTime. Roll plays its animation until
			// 0.7 s before the end, then blends into the foot pose.
			case State.Dash:
				animator.SetUsingConsumableState(ConsumableAnimationType.Dash);
				if (dashEndTime <= avatarManager.gameManager.GameTime) {
					CurrentState = State.Foot;
				}
				break;

			case State.Roll:
				if (avatarManager.gameManager.GameTime < dashEndTime - 0.7f) {
					animator.SetUsingConsumableState(ConsumableAnimationType.Roll);
				} else {
					animator.SetFootState(FootState == FootState.Crouch);
				}

				if (dashEndTime <= avatarManager.gameManager.GameTime) {
					CurrentState = State.Foot;
				}
				break;
			case State.Stunned:
				animator.SetStunState();
				// Infinite stun preventation.
				avatarStoppedTime += Time.deltaTime;
				break;
			// The gush fires every frame until consumableApplyEndTime, then restores the weapon
			// stored by SetGushWeapon and clears the consumable choice.
			case State.Gush:
				CheckStealthEnemy();
				Move();
				Look();
				weaponVisible = true;
				UpdateVisibilityInStealthZone();
				Gush();
				if (consumableApplyEndTime <= avatarManager.gameManager.GameTime) {
					CurrentState = State.Foot;
					chosenConsumable = -1;
					pendingConsumable = -1;
					LoadWeapon(weaponBeforeGush);
				}
				break;
			// Landing happens only where this client simulates the transform. Dropping to 0.23 m
			// height or below snaps the avatar to 0.05 m and returns it to Foot.
			case State.Parachute:
				animator.SetParachute();
				ParachuteMove();
				// Landing
				if (isEnabledLocalTransformSimulation)
				{
					if (character.transform.position.y <= 0.23f)
					{
						Vector3 position = character.transform.position;
						position.y = 0.05f;
						character.transform.position = position;
						animator.SetFootState(false);
						CurrentState = State.Foot;
						parachuteAnim?.SetBool("End", true);
						// Control handover
						if (IsBot && peerId == avatarManager.LocalAvatarId)
						{
							// The owning client's bot hands movement back to its NavMeshAgent
							// after landing.
							navMeshAgent.enabled = true;
						}
					}
					// Bots turn their agent off during descent. Within 3 m of ground on layer mask
					// 1, or below 3 m height, they also fall an extra 9.8 m per second. A ray hit
					// within 0.65 m snaps them onto the surface.
					if (IsBot)
					{
						navMeshAgent.enabled = false;
						if (Physics.Raycast(character.transform.position, Vector3.down, 3f, 1) || character.transform.position.y <= 3f)
						{
							character.transform.Translate(new Vector3(0, -9.8f * Time.deltaTime, 0));
							animator.SetFootState(false);
							parachuteAnim.SetBool("End", true);
						}
						//Landing raycast
						if (Physics.Raycast(character.transform.position, Vector3.down, out var hitInfo, 0.65f, 1))
						{
							character.transform.position = hitInfo.point + Vector3.up * 0.05f;
							CurrentState = State.Foot;
							if (peerId == avatarManager.LocalAvatarId)
							{
								navMeshAgent.enabled = true;
							}
						}
					}
					else if (Physics.Raycast(character.transform.position, Vector3.down, 3f, 1))
						{
							// Human players land as soon as ground on layer mask 1 is within 3 m,
							// and the move joystick is reset.
							parachuteAnim.SetBool("End", true);
							animator.SetFootState(false);
							CurrentState = State.Foot;
							avatarManager.gameManager.HUD.moveJoystick.Reset(false);
						}
				}
				break;

			case State.Knee:
				CheckStealthEnemy();

				animator.SetKneeState();
				// Kneeling cancels the invisibility buff and the target lock.
				buffs[(int)BuffType.Invisibility].isActive = false;
				TargetLocked = false;
				// On the knees, nothing moves or turns while avatarStoppedTime has not passed.
				if (Time.time < avatarStoppedTime)
					break;

				Move();
				Look();

				UpdateVisibilityInStealthZone();
				break;
			}
		}

		/// <summary>
		/// Seat mode speed ramps with crouching at stealthZoneVelocityApplySpeed, interpolating the
		/// added speed from 0 to stealMovementSpeedAdd.
		/// </summary>
		private void UpdatePlayerVelocity()
		{
			if (FootState == FootState.Crouch) {
				seatModeProgress += Time.deltaTime * Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
				if (seatModeProgress > 1) {
					seatModeProgress = 1;
				}
			} else {
				seatModeProgress -= Time.deltaTime * Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
				if (seatModeProgress < 0) {
					seatModeProgress = 0;
				}
			}

			seatModeVelocityModifier.value = Mathf.Lerp(0, Settings.Instance.playerSettings.stealMovementSpeedAdd, seatModeProgress);
		}
		
		/// <summary>
		/// The body copies the seat's position and rotation each frame.
		/// </summary>
		private void UpdateInVehicle()
		{
			var vehicle = avatarManager.gameManager.VehicleManager.GetVehicle(VehicleId);
			var seatTransform = vehicle.GetSeat(VehicleSeatId).transform;
			character.transform.position = seatTransform.position;
			character.transform.rotation = seatTransform.rotation;
		}

		/// <summary>
		/// Enters the nearest vehicle within 3.5 m, taking any free seat.
		/// </summary>
		internal void TryEnterInNearestVehicle()
		{
			var nearestVehicle = avatarManager.gameManager.VehicleManager.GetNearestVehicleInRange(
				character.transform.position, MaxVehicleEnterDistance);

			if (nearestVehicle == null) {
				return;
			}

			EnterInVehicle(nearestVehicle);
		}

		/// <summary>
		/// Allowed only on foot and throws otherwise. Seat 0 means any free seat. When a specific
		/// seat is requested and occupied, the avatar with the lower id keeps it. Example: avatar 5
		/// evicts occupant 3 but gives up against occupant 8. Zone tracking is cleared because a
		/// seated avatar is no longer in any zone.
		/// </summary>
		internal void EnterInVehicle(Vehicle.Vehicle vehicle, int seatId = 0)
		{
			if (CurrentState != State.Foot) {
				throw new Exception(
					"EnterInVehicle allowed only in Foot state! Current state: " + CurrentState);
			}

			if (vehicle.Destroyed) {
				return;
			}

			vehicle.headlights.SetActive(true);
			if (seatId == 0) {
				var seat = vehicle.TryGetEmptySeat();
				if (seat == null) {
					return;
				}
				seat.avatarId = id;
				VehicleSeatId = seat.id;
			} else {
				var seat = vehicle.GetSeat(seatId);
				if (seat.avatarId != 0) {
					if (seat.avatarId > id) {
						return;
					}
					AvatarController occupier = avatarManager.GetAvatar(seat.avatarId);
					occupier.LeaveFromVehicle();
				}
				seat.avatarId = id;
				VehicleSeatId = seatId;
			}

			CurrentState = State.InVehicle;
			VehicleId = vehicle.Id;
			ResetZonesInfluence();
			stealthAvatarZoneInvisibleIds.Clear(false);
			stealthAvatarZones.Clear(false);
		}

		/// <summary>
		/// Throws unless the avatar is in a vehicle and holds the seat it recorded. It frees the
		/// seat, re-enables the controller, and places the avatar at the seat's exit facing out. In
		/// the Tutorial game mode leaving the vehicle kills the avatar.
		/// </summary>
		internal void LeaveFromVehicle()
		{
			if (CurrentState != State.InVehicle) {
				throw new Exception("LeaveFromVehicle allowed only in InVehicle state!");
			}

			var vehicle = avatarManager.gameManager.VehicleManager.GetVehicle(VehicleId);
			vehicle.headlights.SetActive(false);

			var seat = vehicle.GetSeat(VehicleSeatId);
			if (seat.avatarId != id) {
				throw new Exception("Invalid player vehicle data!");
			}
			characterController.enabled = true;
			seat.avatarId = 0;
			CurrentState = State.Foot;
			VehicleId = 0;
			VehicleSeatId = 0;

			character.transform.position = seat.exitTransform.position;
			WishDirection = seat.exitTransform.forward;

			if (avatarManager.gameManager.gameMode == GameManager.GameMode.Tutorial) {
				Health = 0;
				OnDeath(Vector3.zero);
			}
		}

		public bool GetCanPickUp(int itemId)
		{
			return canPickUpChecker.GetCanPickUp(itemId, Inventory);
		}

		/// <summary>
		/// Starts a consumable only if GetCanUseConsumable allows it. The end time comes from the
		/// caller and the Update branch applies the effect. consumableUsageIndex is a byte and
		/// wraps from 255 to 0. Damage, Mine, Turret and Gush uses count as attack consumables.
		/// </summary>
		internal void UseConsumable(float endTime)
		{
			ConsumableItemData itemData = (ConsumableItemData)Settings.Instance.itemSettings.Items[chosenConsumable].data;

			if (!GetCanUseConsumable(itemData)) {
				return;
			}

			CurrentState = State.UsingConsumable;
			consumableUseStartTime = avatarManager.gameManager.GameTime;
			consumableUseEndTime = endTime;
			delayAfterUsage = false;
			consumableUsageIndex++;

			if (itemData.effect == ConsumableEffect.Damage ||
				itemData.effect == ConsumableEffect.Mine ||
				itemData.effect == ConsumableEffect.Turret ||
				itemData.effect == ConsumableEffect.Gush) {
				attackConumablesUsed++;
			}

			if (itemData.usageAudioClip != null) {
				character.useConsumableAudioSource.clip = itemData.usageAudioClip;
				character.useConsumableAudioSource.Play();
			}
		}

		/// <summary>
		/// Gush attributes come from the item alone, cleared and rebuilt here, and the barrage
		/// weapon replaces the current one until the end time.
		/// </summary>
		internal void ApplyGush(int itemId, float endTime)
		{
			CurrentState = State.Gush;
			consumableInApply = itemId;
			consumableApplyEndTime = endTime;
			consumableAttributes.Clear();
			ItemData itemData = Settings.Instance.itemSettings.Items[itemId].data;
			consumableAttributes.AddModifiers(itemData, 1f);
			SetGushWeapon();
		}

		public Vector3 DashEndPosition { get; protected set; }

		/// <summary>
		/// The dash effect plays only on entering Dash, not on a refresh or when dead, and only if
		/// visible. The local avatar ignores its own Skill bit here. The effect lasts until the end
		/// time.
		/// </summary>
		internal void Dash(float endTime, Vector3 endPosition)
		{
			dashEndTime = endTime;
			DashEndPosition = endPosition;
			int currentInvisible = isLocalAvatar ? invisible & ~(int)InvisibleFlags.Skill : invisible;
			if ((CurrentState != State.Dash && currentState != State.Dead) && currentInvisible == 0) {
				avatarManager.gameManager.EffectManager.CreateEffect("Dash", character.effectTransform, endTime - avatarManager.gameManager.GameTime);
			}
			CurrentState = State.Dash;
		}

		/// <summary>
		/// A Roll call while already rolling, with an end time within 0.25 s of the current one,
		/// keeps the current roll. A larger difference restarts it with the new end time.
		/// </summary>
		internal void Roll(float endTime, Vector3 endPosition)
		{
			DashEndPosition = endPosition;
			if (CurrentState == State.Roll && Mathf.Abs(dashEndTime - endTime) < 0.25f) {
				// That's completely wrong to continue current state like that.
				// This is just locked by time as it does... how it used to work once.
				// In particular it allows for the local player resets its roll attempt
				// because of the packet received from the server.
				return;
			}

			dashEndTime = endTime;

			CurrentState = State.Roll;
		}

		/// <summary>
		/// The canopy is created once and reused while it exists. A non-bot gets the parachute
		/// texture chosen for its player unless that name starts with "Default". Its lines end at
		/// the character's hands.
		/// </summary>
		internal void Parachute()
		{
			if (!parachuteAnim)
			{
				var parachutePrefab = Resources.Load<GameObject>("Prefabs/parachute");
				var parachuteObj = UnityEngine.Object.Instantiate(parachutePrefab, character.transform);
				var pt = avatarManager.gameManager.GetClient(peerId).parachute;
				if (!IsBot && !string.IsNullOrEmpty(pt) && !pt.StartsWith("Default")) {
					parachuteObj.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture =
						Resources.Load<Texture>("Textures/Parachutes/" + pt);
				}
				parachuteObj.transform.localPosition = Vector3.zero;
				parachuteObj.SetActive(true);
				parachuteAnim = parachuteObj.GetComponent<Animator>();
				parachuteObj.transform.Find("line_hand1").GetComponent<LineIK>().end = character.leftHand;
				parachuteObj.transform.Find("line_hand2").GetComponent<LineIK>().end = character.rightHand;
			}
			CurrentState = State.Parachute;
		}

		/// <summary>
		/// Returns to Knee while the knee buff is active and to Foot otherwise, and destroys the
		/// consumable's held object and direction line.
		/// </summary>
		internal void StopUsingConsumable()
		{
			CurrentState = (HasKneeStateBuff) ? State.Knee : State.Foot;

			if (consumableObject != null) {
				UnityEngine.Object.Destroy(consumableObject);
				consumableObject = null;
			}

			if (consumableEnemyDirectionLine != null) {
				UnityEngine.Object.Destroy(consumableEnemyDirectionLine);
				consumableEnemyDirectionLine = null;
			}
		}

		/// <summary>
		/// Kneeling avatars use separate auto-aim angles from the settings.
		/// </summary>
		internal float GetAvatarNewAutoAimMaxAngle()
		{
			if (CurrentState == State.Knee) {
				return Settings.Instance.playerSettings.newAutoAimMaxAngleForKnee;
			}
			return Settings.Instance.playerSettings.newAutoAimMaxAngle;
		}

		internal float GetAvatarNewAutoAimShootAngle()
		{
			if (CurrentState == State.Knee) {
				return Settings.Instance.playerSettings.newAutoAimShootAngleForKnee;
			}
			return Settings.Instance.playerSettings.newAutoAimShootAngle;
		}

		internal bool HasItem(int item)
		{
			return (Inventory.TryGetValue(item, out int count) && count > 0);
		}

		/// <summary>
		/// Sprint is driven by input for the local avatar, so setting it from the network is
		/// refused there with an exception.
		/// </summary>
		internal void SetSprintForRemoteAvatar(bool value)
		{
			if (isLocalAvatar) {
				throw new InvalidOperationException("Could not set sprint state: avatar is local!");
			}
			this.IsSprint = value;
		}

		/// <summary>
		/// A changed hit value adds one stack to each AbilityHit passive's local buff. Repeating
		/// the same value adds nothing.
		/// </summary>
		internal void UpdateSkillHitData(int data)
		{
			if (data != skillHitData) {
				skillHitData = data;
				for (int i = 0; i < passiveSkills.Count; i++) {
					var skill = Settings.Instance.itemSettings.Items[passiveSkills[i]].data as PassiveSkill;
					if (skill != null && skill.condition == PassiveSkill.Condition.AbilityHit) {
						AddLocalBuff(skill.localBuffType);
					}
				}
			}
		}

		internal bool HasKneeStateBuff => buffs[(int)BuffType.KneeStateRegen] != null && buffs[(int)BuffType.KneeStateRegen].isActive;

		/// <summary>
		/// Valid only in Finishing, where the opponent is set. It returns -1 otherwise.
		/// </summary>
		internal int FinishingOpponentId
		{
			get
			{
				if (CurrentState != State.Finishing) {
					return -1;
				}
				return finishingStateInfo.opponent.id;
			}
		}

		/// <summary>
		/// Finishing move state shared between the killer's and the victim's controllers. The
		/// killer holds the walk target and camera angle, and both sides hold the animation timing.
		/// </summary>
		private struct FinishingStateInfo
		{
			public AvatarController opponent;
			public bool isKiller;
			public FinishingAnimWeapon weaponType;
			public Quaternion targetRotation;
			public Vector3 targetPosition;
			public bool animStarted;
			public float animFinishTime;
			public bool isTargetPosition;
			public bool inited;
			public float cameraAngle;
			public float stateTime;
			public bool universalAnim;
			public float animLength;

			/// <summary>
			/// Playing faster shortens the animation and moves the finish time earlier by the saved
			/// amount. Example: length 3 with finish at T + 3 becomes length 1.5 with finish at T +
			/// 1.5 at speed 2.
			/// </summary>
			public void CorrectInfoBySpeed(float speed)
			{
				float originalLength = animLength;
				animLength /= speed;
				animFinishTime -= originalLength - animLength;
			}
		}

		/// <summary>
		/// Wraps a ragdoll instance and its spine rigidbody, found by a fixed bone path, which
		/// receives the death impulse.
		/// </summary>
		internal class RagdollObject
		{
			public Transform rootTransform;
			public Rigidbody impulseTargetRigidbody;

			public RagdollObject(Transform rootTransform)
			{
				this.rootTransform = rootTransform;
				impulseTargetRigidbody = rootTransform.Find("Bip01/Bip01 PelvisBone01/Bip01 Pelvis/Bip01 Spine1/Bip01 Spine2").GetComponent<Rigidbody>();
			}
		}

		/// <summary>
		/// A passive's local buff: stacks up to maxCount, an active timer that clears stacks when
		/// it runs out, and a cooldown that gates new stacks. Update and AddLocalBuff drive the
		/// timers.
		/// </summary>
		public class LocalBuffInfo
		{
			public LocalBuffType buffType;
			public float activeTimer;
			public float cooldownTimer;
			public float amount;
			public int maxCount;
			public float cooldown;
			public float activeTime;
			public int itemId;
			public int count;
		}

		/// <summary>
		/// What ProcessHit struck, so callers play surface sounds only when no avatar was hit.
		/// </summary>
		private enum HitResult
		{
			No = 0,
			Avatar = 1,
			Vehicle = 2,
			Mine = 3,
		}

		public enum HitType
		{
			Weapon = 0,
			Bow = 1,
		}

		/// <summary>
		/// Bits of the invisible mask. Each source sets its own bit, so the avatar becomes visible
		/// only when all of them are cleared.
		/// </summary>
		[Flags]
		internal enum InvisibleFlags
		{
			FogOfWar = 1,
			StealthZone = 2,
			Skill = 4,
		}

		/// <summary>
		/// Values are bytes, and Dead is 0, the default value.
		/// </summary>
		internal enum State : byte
		{
			Dead = 0,
			Foot = 1,
			InVehicle = 2,
			UsingConsumable = 3,
			Dash = 4,
			Stunned = 5,
			Gush = 6,
			Roll = 7,
			Parachute = 8,
			Knee = 9,
			Finishing = 10,
		}

		/// <summary>
		/// The normal cycle is NotReady, Preparation, Ready, Disarmament, NotReady, with Reloading
		/// from Ready. A switch runs SwitchDisarment and then SwitchPreparation.
		/// </summary>
		public enum WeaponState : byte
		{
			NotReady = 0,
			Preparation = 1,
			Disarmament = 2,
			Ready = 3,
			Reloading = 4,
			SwitchDisarment = 5,
			SwitchPreparation = 6,
		}

		internal enum WeaponType : byte
		{
			Shoot = 0,
			Consumable = 1,
		}
	}
}
