using System;
using System.Collections.Generic;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.Lobby.Character;
using Client.MonoBehaviours;
using Client.Network.Lobby.Skills;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// Keeps the avatars of the match (players and bots), the local avatar and a pool of weapon
	/// models and characters.
	/// </summary>
	internal class AvatarManager
	{
		internal readonly GameManager gameManager;
		internal readonly List<AvatarController> avatars = new List<AvatarController>();

		private readonly Dictionary<CharacterType, Stack<AvatarController>> avatarPool = new Dictionary<CharacterType, Stack<AvatarController>>();
		private readonly Dictionary<int, Stack<Weapon>> weaponPool = new Dictionary<int, Stack<Weapon>>();

		internal AvatarController LocalAvatar { get; private set; }

		/// <summary>
		/// The id of the local player's avatar; -1 until it spawns. It is kept after the local
		/// avatar dies, because the bots it controls still carry it as their peer id.
		/// </summary>
		internal int LocalAvatarId { get; private set; } = -1;

		internal AvatarManager(GameManager gameManager)
		{
			this.gameManager = gameManager;
		}

		/// <summary>
		/// Creates one avatar of each character type ahead of the match, so the first spawns do
		/// not load the character prefabs.
		/// </summary>
		internal void InitializePool()
		{
			foreach (CharacterType characterType in Enum.GetValues(typeof(CharacterType)))
			{
				GetPool(characterType).Push(new AvatarController(this, characterType));
			}
		}

		internal AvatarController AddAvatar(int avatarId, int peerId, CharacterType characterType, SkillSet activeSkills,
			SkillSet passiveSkills, SpecializationLevelStats stats)
		{
			Stack<AvatarController> pool = GetPool(characterType);
			AvatarController avatar = pool.Count > 0 ? pool.Pop() : new AvatarController(this, characterType);
			avatar.Initialize(avatarId, peerId, activeSkills, passiveSkills, stats);
			avatars.Add(avatar);
			return avatar;
		}

		internal AvatarController GetAvatar(int avatarId)
		{
			for (int i = 0; i < avatars.Count; i++)
			{
				if (avatars[i].id == avatarId)
				{
					return avatars[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Null once the local avatar has died; the dead avatar stays marked as the local one.
		/// </summary>
		internal void SetLocalAvatar(AvatarController avatar)
		{
			LocalAvatar = avatar;
			if (avatar != null)
			{
				avatar.isLocalAvatar = true;
				// The client is position-authoritative: the local avatar moves itself and sends where it is.
				avatar.IsEnabledLocalTransformSimulation = true;
				LocalAvatarId = avatar.id;
			}
			else
			{
				// The noise markers stand around the local avatar: with it gone, none are shown.
				gameManager.AudibilityManager.noises.Clear();
			}
		}

		internal void Update()
		{
			for (int i = 0; i < avatars.Count; i++)
			{
				avatars[i].Update();
			}
		}

		/// <summary>
		/// Takes a model of the weapon from the pool, or loads a new one.
		/// </summary>
		internal Weapon PopWeapon(int weaponId)
		{
			Stack<Weapon> pool;
			if (weaponPool.TryGetValue(weaponId, out pool) && pool.Count > 0)
			{
				return pool.Pop();
			}
			// Variants of a weapon (rare, epic...) share the model of their base item.
			ItemData baseItemData = Settings.Instance.itemSettings.GetItem(Settings.Instance.itemSettings.Items[weaponId].baseItem);
			Weapon weapon = UnityEngine.Object.Instantiate(Resources.Load<Weapon>("Prefabs/Weapons/" + baseItemData.name));
			weapon.ItemId = weaponId;
			return weapon;
		}

		internal void PushWeapon(Weapon weapon)
		{
			Stack<Weapon> pool;
			if (!weaponPool.TryGetValue(weapon.ItemId, out pool))
			{
				pool = new Stack<Weapon>();
				weaponPool.Add(weapon.ItemId, pool);
			}
			pool.Push(weapon);
		}

		/// <summary>
		/// Casts a ray against everything a shot can strike, avatars' hit colliders and shields
		/// included.
		/// </summary>
		internal bool RaycastAvatarSphere(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, out GameObject hitObject, float range)
		{
			if (Physics.Raycast(origin, direction, out hitInfo, range, AvatarController.hitMask))
			{
				hitObject = hitInfo.collider.gameObject;
				return true;
			}
			hitObject = null;
			return false;
		}

		/// <summary>
		/// Tells whether the struck object belongs to a living avatar other than the shooter. A
		/// stunned victim takes the weapon's damage multiplier for stunned targets. When sendHit
		/// is set, the hit is requested from the game, for the shots this client simulates.
		/// </summary>
		internal bool CheckHitAvatar(GameObject hitObject, int shooterId, int weaponId, ref float damage, bool isCritical,
			out AvatarController victimAvatar, bool melee = false, bool sendHit = true)
		{
			victimAvatar = null;
			Character victimCharacter = hitObject.GetComponentInParent<Character>();
			if (victimCharacter == null || victimCharacter.avatar == null)
			{
				return false;
			}
			AvatarController victim = victimCharacter.avatar;
			if (victim.id == shooterId || victim.Health <= 0)
			{
				return false;
			}
			victimAvatar = victim;
			ItemData weaponData = Settings.Instance.itemSettings.GetItem(weaponId);
			if (victim.CurrentState == AvatarController.State.Stunned && weaponData != null)
			{
				damage *= weaponData.damageModifierForStunnedTarget;
			}

			AvatarController shooter = GetAvatar(shooterId);
			// Only the shots this client simulates for itself (its own avatar and the bots it
			// controls) are sent; the others are reported by their own clients.
			if (!sendHit || shooter == null || shooter.peerId != LocalAvatarId)
			{
				return true;
			}
			bool buffApplied = weaponData != null && weaponData.buff != BuffType.None;
			if (victim.IsBot)
			{
				int piercing = melee ? 0 : (int)shooter.attributes.GetCalculatedValue(AttributeType.ArmorPiercing);
				gameManager.RequestHitBot(victim.id, shooterId, weaponId, (int)damage, piercing, buffApplied);
			}
			else
			{
				gameManager.RequestHitPlayer(shooterId, victim.id, weaponId, (int)damage, buffApplied);
			}
			return true;
		}

		/// <summary>
		/// Looks for a living avatar on foot within the radius that is firing or swinging.
		/// </summary>
		internal bool CheckAttackingAvatar(Vector3 position, float radius, out AvatarController attacker)
		{
			float sqrRadius = radius * radius;
			for (int i = 0; i < avatars.Count; i++)
			{
				AvatarController avatar = avatars[i];
				if (avatar.Health <= 0 || avatar.CurrentState != AvatarController.State.Foot || avatar.Buttons == Buttons.None)
				{
					continue;
				}
				if ((avatar.character.transform.position - position).sqrMagnitude <= sqrRadius)
				{
					attacker = avatar;
					return true;
				}
			}
			attacker = null;
			return false;
		}

		private Stack<AvatarController> GetPool(CharacterType characterType)
		{
			Stack<AvatarController> pool;
			if (!avatarPool.TryGetValue(characterType, out pool))
			{
				pool = new Stack<AvatarController>();
				avatarPool.Add(characterType, pool);
			}
			return pool;
		}
	}
}
