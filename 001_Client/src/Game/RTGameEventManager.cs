/*
 * Counts the local player's in-match gameplay events by numeric id and forwards each one to the
 * quest progress tracker. At construction every name in GameEventManager.EventList is mapped to
 * its index. The internal methods translate gameplay occurrences into one or more named events,
 * some only when the local avatar or the killed enemy stands in a given game zone. AddEvent drops
 * counts below 1 and logs unknown names; otherwise it adds the count under the id in gameEventPool
 * and calls ProcessGameEvent with the same name and count.
 */
using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    internal sealed class RTGameEventManager
    {
        internal struct RTGameEvent
        {
            public int key;
            public int count;
        }
        private GameManager gameManager;

        /// <summary>
        /// Event id to the count accumulated so far.
        /// </summary>
        internal Dictionary<int, int> gameEventPool = new Dictionary<int, int>(32);
        internal Dictionary<string, int> gameEventIds = new Dictionary<string, int>();

        internal RTGameEventManager(GameManager gameManager)
        {
            this.gameManager = gameManager;

            for (int i = 0; i < GameEventManager.EventList.Length; i++)
            {
                // If a name appears twice in EventList, its id is the later index.
                gameEventIds[GameEventManager.EventList[i].name] = i;
            }             
        }

        private void AddEvent(string key, int count)
        {
            // Counts below 1 are dropped, so a float amount under 1 truncates to 0 and is lost.
            if (count < 1)
                return;

            if (!gameEventIds.ContainsKey(key))
            {
                Debug.LogError("Unknown event id " + key);
                return;
            }            
                

            int val = gameEventIds[key];
            if (gameEventPool.ContainsKey(val))
                gameEventPool[val] += count;
            else
                gameEventPool[val] = count;

            // Quest progress sees the same event; for some names, such as pickup_items_amount,
            // ProcessGameEvent also updates a per-match max event.
            gameManager.QuestProgressManager.ProcessGameEvent(key, count);
        }

        internal void DamageCausedToEnemy(int weaponId, float amount)
        {
            // Damage from weapon ids missing in settings is not counted.
            var weaponItem = Settings.Instance.itemSettings.GetItem(weaponId);
            if (weaponItem == null)
                return;

            AddEvent("damage_caused_to_enemies", (int)(amount));
        }

        internal void CriticalDamageCausedToEnemy(float amount)
        {
            AddEvent("critical_damage_caused_to_enemies", (int)(amount));
        }

        internal void ArmorPointsSpent(float amount)
        {
            AddEvent("armor_points_spent_amount", (int)amount);
        }

        internal void HidInTheBushes()
        {
            AddEvent("hide_in_bush_amount", 1);
        }

        internal void SkillUsed(string name)
        {
            // Every skill except Roll counts as used.
            if (name != "Roll")
                AddEvent("used_skills_amount", 1);
        }

        /// <summary>
        /// NonEquipable items count as anomaly pickups and all others as item pickups, then the
        /// weapon type, armor and epic primary weapon may add more. Example: an epic rifle in the
        /// primary weapon slot adds pickup_items_amount, equip_rifle_amount and equip_epic_weapon.
        /// </summary>
        internal void ItemPickedUp(int id)
        {
            ItemData data = Settings.Instance.itemSettings.GetItem(id);
            if (data.slot == SlotType.NonEquipable)
                AddEvent("pickup_anomaly_amount", 1);
            else
                AddEvent("pickup_items_amount", 1);

            switch (data.gameEventType)
            {
                case GameEventManager.WeaponType.Rifle:
                    AddEvent("equip_rifle_amount", 1);
                    break;
                case GameEventManager.WeaponType.SniperRifle:
                    AddEvent("equip_sniper_amount", 1);
                    break;
                case GameEventManager.WeaponType.SubmachineGun:
                    AddEvent("equip_uzi_amount", 1);
                    break;
                case GameEventManager.WeaponType.RocketGun:
                    AddEvent("equip_rpg_amount", 1);
                    // The zone is taken from the local avatar's position when the item is picked
                    // up.
                    if (gameManager.AvatarManager.LocalAvatar != null && gameManager.gameZoneManager.GetZoneType(gameManager.AvatarManager.LocalAvatar.character.transform.position) == GameZoneType.OldCity)
                        AddEvent("equip_rpg_in_oldcity", 1);
                    break;
                case GameEventManager.WeaponType.Shotgun:
                    AddEvent("equip_shotgun_amount", 1);
                    break;
                case GameEventManager.WeaponType.Minigun:
                    AddEvent("equip_minigun_amount", 1);
                    break;
                case GameEventManager.WeaponType.Pistol:
                    AddEvent("equip_pistol_amount", 1);
                    break;
                default:
                    break;
            }

            if (data is ArmorItemData)
                AddEvent("equip_armor_amount", 1);

            if (data.slot == SlotType.PrimaryWeapon &&
                data.rarity == Rarity.Epic)
                AddEvent("equip_epic_weapon", 1);
        }

        internal void ChestOpened(Rarity rarity, bool isBad)
        {
            AddEvent("open_chests_amount", 1);            

            // The military-base event depends on where the local avatar stands when the chest
            // opens.
            if (gameManager.AvatarManager.LocalAvatar != null && gameManager.gameZoneManager.GetZoneType(gameManager.AvatarManager.LocalAvatar.character.transform.position) == GameZoneType.MilitaryBase)
                AddEvent("open_chest_in_militarybase", 1);
        }

        internal void AnomalyGathered()
        {
            AddEvent("pickup_anomaly_amount", 1);
        }

        internal void HealedSelf(int healAmount)
        {
            // A heal of 0 or less adds nothing.
            AddEvent("restore_hp_amount", healAmount);
        }

        internal void WeaponReplaced()
        {
            AddEvent("change_weapon_amount", 1);
        }

        internal void AirdropOpen()
        {
            AddEvent("open_airdrop_amount", 1);
        }

        /// <summary>
        /// Only kills of an enemy standing in the military base zone are counted; ids with no known
        /// avatar are ignored.
        /// </summary>
        internal void KillEnemy(int enemyId)
        {
            var player = gameManager.AvatarManager.GetAvatar(enemyId);
            if (player == null)
                return;
            if (gameManager.gameZoneManager.GetZoneType(player.character.transform.position) == GameZoneType.MilitaryBase)
                AddEvent("enemies_killed_in_militarybase", 1);
        }

    }
}
