using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.HUD
{
    /// <summary>
    /// The mines and puddles lying on the map. A mine arms after the activation time; an enemy of
    /// its owner coming within the warning range sets it off, and it blows up a second later,
    /// hurting everyone within the detonation range. Mines this client places, sets off or blows
    /// up are queued for the match to send.
    /// </summary>
    internal class MineManager
    {
        internal enum MineState
        {
            Arming,
            Armed,
            Warning
        }

        internal class Mine
        {
            internal int id;
            internal int itemId;
            internal int ownerId;
            internal float startTime;
            /// <summary>
            /// When a set-off mine blows up; an earlier time reported for it wins.
            /// </summary>
            internal float explosionTime = float.MaxValue;
            internal int health = 1;
            internal MineState state;
            internal Transform transform;
        }

        internal struct PendingMineExplosion
        {
            internal int mineId;
            internal float explosionTime;
        }

        internal struct PendingDamage
        {
            internal int culpritPeer;
            internal int victimPeer;
            internal int weaponId;
            internal int damage;
            internal bool buffApplied;
        }

        private const float WarningTime = 1f;

        internal readonly List<Mine> mines = new List<Mine>();
        internal readonly List<Mine> pendingMines = new List<Mine>();
        internal readonly List<PendingMineExplosion> pendingMineExplosion = new List<PendingMineExplosion>();
        internal readonly List<PendingDamage> pendingDamage = new List<PendingDamage>();

        private readonly GameManager gameManager;
        private int placedMinesCount;

        internal MineManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// Places a mine of the item for its owner (an avatar, or a damage source such as a
        /// chest). A mine of this client's own avatar or bots is queued to be sent.
        /// </summary>
        internal void SetMine(Vector3 localPosition, int itemId, int ownerId)
        {
            Mine mine = CreateMine(ownerId * 1000 + ++placedMinesCount, itemId, ownerId, gameManager.GameTime, localPosition);
            if (IsLocal(ownerId))
            {
                pendingMines.Add(mine);
            }
        }

        /// <summary>
        /// A mine another client placed.
        /// </summary>
        internal void AddMine(int mineId, float startTime, Vector3 localPosition)
        {
            CreateMine(mineId, gameManager.ItemManager.MineItemId, mineId / 1000, startTime, localPosition);
        }

        /// <summary>
        /// Hurts everyone within the radius with the full damage. The hits of a culprit this client
        /// simulates are dealt here; those of a damage source only to this client's own avatar and
        /// bots, since every client deals them to its own.
        /// </summary>
        internal void Explosion(int culpritId, int damage, Vector3 localPosition, float radius)
        {
            bool localCulprit = IsLocal(culpritId);
            if (!localCulprit && culpritId >= 0)
            {
                return;
            }
            int weaponId = gameManager.ItemManager.MineItemId;
            foreach (AvatarController victim in gameManager.AvatarManager.avatars)
            {
                if (victim.Health <= 0 || Vector3.Distance(victim.character.transform.localPosition, localPosition) > radius)
                {
                    continue;
                }
                if (!localCulprit && victim.peerId != gameManager.AvatarManager.LocalAvatarId)
                {
                    continue;
                }
                if (!victim.IsBot)
                {
                    pendingDamage.Add(new PendingDamage { culpritPeer = culpritId, victimPeer = victim.id, weaponId = weaponId, damage = damage });
                }
                else if (victim.peerId == gameManager.AvatarManager.LocalAvatarId)
                {
                    gameManager.BotManager.HitBot(culpritId, victim, weaponId, damage, false);
                }
                else
                {
                    gameManager.RequestHitBot(victim.id, culpritId, weaponId, damage, 0, false);
                }
            }
        }

        /// <summary>
        /// A shot that strikes a mine damages it instead of passing on.
        /// </summary>
        internal bool ProcessHit(GameObject hitObject, int shooterId, float damage)
        {
            foreach (Mine mine in mines)
            {
                if (hitObject.transform == mine.transform || hitObject.transform.parent == mine.transform)
                {
                    gameManager.RequestMineHit(mine.id, shooterId, (int)damage);
                    return true;
                }
            }
            return false;
        }

        internal void Update()
        {
            Settings.MineSettings settings = Settings.Instance.mineSettings;
            for (int i = mines.Count - 1; i >= 0; i--)
            {
                Mine mine = mines[i];
                if (mine.health <= 0)
                {
                    RemoveMine(i);
                    continue;
                }
                switch (mine.state)
                {
                    case MineState.Arming:
                        if (gameManager.GameTime - mine.startTime >= settings.activationTime)
                        {
                            mine.state = MineState.Armed;
                        }
                        break;
                    case MineState.Armed:
                        if (IsLocalEnemyNear(mine, settings.warningRange))
                        {
                            mine.state = MineState.Warning;
                            mine.explosionTime = gameManager.GameTime + WarningTime;
                            pendingMineExplosion.Add(new PendingMineExplosion { mineId = mine.id, explosionTime = mine.explosionTime });
                        }
                        break;
                    case MineState.Warning:
                        if (gameManager.GameTime >= mine.explosionTime)
                        {
                            Vector3 position = mine.transform.localPosition;
                            gameManager.EffectManager.CreateExplosion(position, settings.detonationRange, !IsLocal(mine.ownerId));
                            Explosion(mine.ownerId, (int)((ConsumableItemData)Settings.Instance.itemSettings.Items[mine.itemId].data).EffectHealth,
                                position, settings.detonationRange);
                            RemoveMine(i);
                        }
                        break;
                }
            }
        }

        private Mine CreateMine(int mineId, int itemId, int ownerId, float startTime, Vector3 localPosition)
        {
            ItemData itemData = Settings.Instance.itemSettings.Items[itemId].data;
            GameObject mineObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Mines/" + itemData.name));
            mineObject.transform.localPosition = localPosition;
            var mine = new Mine
            {
                id = mineId,
                itemId = itemId,
                ownerId = ownerId,
                startTime = startTime,
                transform = mineObject.transform
            };
            mines.Add(mine);
            return mine;
        }

        private void RemoveMine(int index)
        {
            Object.Destroy(mines[index].transform.gameObject);
            mines.RemoveAt(index);
        }

        /// <summary>
        /// Tells whether the avatar or damage source is simulated by this client: its own avatar
        /// and the bots it hosts.
        /// </summary>
        private bool IsLocal(int avatarId)
        {
            AvatarController avatar = gameManager.AvatarManager.GetAvatar(avatarId);
            return avatar != null && avatar.peerId == gameManager.AvatarManager.LocalAvatarId;
        }

        /// <summary>
        /// Only this client's own avatar and bots set mines off here; the others are reported by
        /// their own clients.
        /// </summary>
        private bool IsLocalEnemyNear(Mine mine, float range)
        {
            foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
            {
                if (avatar.id != mine.ownerId && avatar.Health > 0 && avatar.peerId == gameManager.AvatarManager.LocalAvatarId &&
                    Vector3.Distance(avatar.character.transform.localPosition, mine.transform.localPosition) <= range)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
