/*
 * Runs every thrown consumable (grenades and other projectiles, plus dash and roll moves that
 * borrow the thrower's own character transform) from launch through flight, hit checks and effect
 * to cleanup. Launch starts a local throw and AddProjectile takes an already-encoded id from
 * elsewhere; both fill the projectiles list, which Update advances each frame along a curved
 * trajectory. When a projectile lands, is stopped or expires, DestroyProjectile applies its effect
 * and recycles or fades its scene object. Damage the local owner causes is resolved in
 * ProcessExplosion, which hits bots directly or asks for the hit. Damage to human avatars and
 * stop-on-hit events are queued in the internal pending lists for other code to drain.
 */
namespace Client.Game
{
    using System.Collections.Generic;
    using Analytics;
    using Attributes;
    using ExplosionIndicator;
    using Items;
    using MonoBehaviours;
    using Trajectories;
    using UnityEngine;
    using Vehicle;

    public class GrenadeManager
    {
        private GameManager gameManager;

        /// <summary>
        /// Rolling throw counter. Only its low 8 bits reach a projectile id, so ids made by Launch
        /// repeat their counter part every 256 throws.
        /// </summary>
        private int index = 0;

        /// <summary>
        /// Pools of hidden, reusable projectile objects, indexed by item id. Entries are null for
        /// items the constructor did not pool, and the array is sized by the highest pooled index.
        /// </summary>
        private readonly Stack<Instance>[] projectilePool;
        /// <summary>
        /// Objects left behind by destroyed projectiles that have a fade time. Update returns each
        /// one to its pool or destroys it once its absolute fadeTime has passed.
        /// </summary>
        private readonly List<Instance> projectilesToFade = new(16);
        /// <summary>
        /// Projectiles this client started through Launch. AddProjectile never adds here.
        /// </summary>
        internal readonly List<Projectile> pendingProjectiles;
        internal readonly List<PendingDamage> pendingDamage;
        internal readonly List<PendingInterruption> pendingInterruption;
        internal readonly List<Projectile> projectiles;

        private ExplosionIndicators explosionIndicators = new();

        internal GrenadeManager(GameManager gameManager)
        {
            this.gameManager = gameManager;

            projectiles = new List<Projectile>();
            // Walks the item table from the end so that the first item that qualifies has the
            // highest index and sets the array length. Example: if only items 7 and 3 qualify, the
            // array gets length 8, with entries 7 and 3 filled and all others null.
            for (int i = Settings.Instance.itemSettings.Items.Length - 1; i >= 0; i--)
            {
                Settings.SpawnChanceSettings spawnChanceSettings = Settings.Instance.itemSettings.Items[i];
                // Only consumables that are their own base item get a pool. Variants resolve to
                // their base item in GetProjectile.
                if (spawnChanceSettings.data.slot != SlotType.Consumables || spawnChanceSettings.baseItem != i)
                {
                    continue;
                }
                ConsumableItemData consumableItemData = (ConsumableItemData)spawnChanceSettings.data;
                // Dash and roll use the avatar's character instead of a spawned object, and fading
                // items are destroyed after their fade, so none of these get a pool.
                if (!consumableItemData.Projectile || consumableItemData.Dash || consumableItemData.Roll || consumableItemData.ProjectileFadeTime > 0f)
                {
                    continue;
                }
                if (projectilePool == null)
                {
                    projectilePool = new Stack<Instance>[i + 1];
                }
                Stack<Instance> stack = new Stack<Instance>();
                projectilePool[i] = stack;
                // Each pool is seeded with one hidden object. Later throws pop it, or instantiate
                // fresh objects when the stack is empty.
                Instance projectileData = InstantiateProjectile(spawnChanceSettings.data.name);
                projectileData.transform.gameObject.SetActive(false);
                stack.Push(projectileData);
            }
            pendingDamage = new List<PendingDamage>();
            pendingInterruption = new List<PendingInterruption>();
            pendingProjectiles = new List<Projectile>();
        }

        internal void Update()
        {
            // Runs backwards so RemoveAt(i) never shifts an entry that has not been checked yet.
            for (int i = this.projectilesToFade.Count - 1; i >= 0; i--)
            {
                Instance instance = projectilesToFade[i];
                if (instance.fadeTime <= gameManager.GameTime)
                {
                    projectilesToFade.RemoveAt(i);
                    // An item with a positive fade time has a null pool entry from the
                    // constructor, so objects that reach this point are destroyed rather than
                    // reused.
                    if (projectilePool.Length > instance.poolIndex)
                    {
                        Stack<Instance> pool = projectilePool[instance.poolIndex];
                        if (pool != null)
                        {
                            pool.Push(instance);
                            instance.transform.gameObject.SetActive(false);
                            instance.endEffect?.SetActive(false);
                        }
                        else
                        {
                            GameObject.Destroy(instance.transform.gameObject);
                        }
                    }
                    else
                    {
                        GameObject.Destroy(instance.transform.gameObject);
                    }
                }
            }
            // Runs backwards because DestroyProjectile moves the last entry into slot i. That
            // entry was already handled this frame, so nothing is skipped or processed twice.
            for (int i = projectiles.Count - 1; i >= 0; i--)
            {
                Projectile projectile = projectiles[i];
                ConsumableItemData projectileData = (ConsumableItemData)Settings.Instance.itemSettings.Items[projectile.itemId].data;
                AvatarController avatar = gameManager.AvatarManager.GetAvatar(projectile.peer);
                // A projectile still waiting for its start time, and every dash or roll, is
                // dropped without any effect once its owner is missing or dead.
                if ((projectile.startTime > gameManager.GameTime) || projectileData.Dash || projectileData.Roll)
                {
                    if (avatar == null || avatar.Health <= 0)
                    {
                        DestroyProjectile(i, false);
                        continue;
                    }
                }
                // effectTime is the 1000000 sentinel until the projectile reaches the end of its
                // path, so this fires only after arrival plus EffectDelay. The object is snapped
                // to the exact endpoint before the effect is applied there.
                if (projectile.effectTime <= gameManager.GameTime)
                {
                    projectile.transform.localPosition = projectile.CalculatePosition(projectile.trajectory.distance);
                    DestroyProjectile(i);
                }
                else if (projectile.startTime <= gameManager.GameTime)
                {
                    if (projectileData.Dash || projectileData.Roll)
                    {
                        // Remaining travel time is remaining distance divided by speed. Example:
                        // distance 10, currentDistance 4, speed 12 gives 0.5 s, so the avatar is
                        // told to finish its move at GameTime + 0.5 at the trajectory end. This
                        // call repeats every frame with a fresh estimate.
                        float time = (projectile.trajectory.distance - projectile.currentDistance) / projectileData.ProjectileSpeed;
                        AvatarController avatarController = gameManager.AvatarManager.GetAvatar(projectile.peer);
                        if (projectileData.Dash)
                        {
                            avatarController?.Dash(gameManager.GameTime + time, projectile.CalculatePosition(projectile.trajectory.distance));
                        }
                        else
                        {
                            avatarController?.Roll(gameManager.GameTime + time, projectile.CalculatePosition(projectile.trajectory.distance));
                        }
                    }
                    else if (!projectile.explosionSent && projectile.peer == gameManager.LocalClientId && projectile.effectTime <= gameManager.GameTime + .2f)
                    {
                        ProcessExplosion(projectile);
                        projectile.explosionSent = true;
                    }
                    projectile.transform.gameObject.SetActive(true);
                    projectile.currentDistance += projectileData.ProjectileSpeed * Time.deltaTime;
                    // Arrival clamps the distance to the end of the path and shows the end effect.
                    // It also moves effectTime earlier to now + EffectDelay, never later. Example:
                    // arriving at GameTime 10 with EffectDelay 1.5 gives effectTime 11.5, the
                    // owner's explosion fires from 11.3 on, and the projectile is destroyed at
                    // 11.5.
                    if (projectile.currentDistance >= projectile.trajectory.distance)
                    {
                        projectile.currentDistance = projectile.trajectory.distance;
                        projectile.endEffect?.SetActive(true);
                        float effectTime = gameManager.GameTime + projectileData.EffectDelay;
                        if (projectile.effectTime > effectTime)
                        {
                            projectile.effectTime = effectTime;
                        }
                        continue;
                    }
                    // The previous position is kept so that hit tests and ProcessExplosion sweep
                    // the whole segment flown this frame, not just its end point.
                    projectile.prevPosition = projectile.transform.localPosition;
                    projectile.transform.localPosition = projectile.CalculatePosition();
                    if (projectileData.CheckHit)
                    {
                        #region test avatar negative
                        // A living avatar within 2 units of the swept segment counts as a hit.
                        // Dash and roll measure to the character's feet position, everything else
                        // to its center.
                        bool isAvatarExist = CheckAvatarsNearLine(projectile.prevPosition, projectile.transform.localPosition, 2f, projectileData.Dash || projectileData.Roll, projectile.peer);
                        if (isAvatarExist)
                        #endregion
                        {
                            if (projectile.peer == gameManager.LocalClientId)
                            {
                                // Only the owner acts on the hit. A stop-on-hit projectile is
                                // destroyed with its effect at once, and an interruption carrying
                                // its id and stop position is queued for other code to pick up.
                                if (projectileData.StopOnHit)
                                {
                                    DestroyProjectile(i);
                                    pendingInterruption.Add(new PendingInterruption
                                    {
                                        projectileId = projectile.id,
                                        position = projectile.transform.localPosition
                                    });
                                }
                                else if (projectileData.effectCondition == ConsumableEffectCondition.Hit)
                                {
                                    ApplyEffect(projectile);
                                }
                            }
                            // Every client spawns a cosmetic SkillHit effect for each non-owner
                            // avatar within EffectRadius on the horizontal plane. The effect is
                            // placed 30% of the way from the avatar's center toward the
                            // projectile, with the height difference ignored.
                            float effectRadiusSqr = projectileData.EffectRadius * projectileData.EffectRadius;
                            Vector3 projectilePosition = projectile.transform.localPosition;
                            for (int k = 0; k < gameManager.AvatarManager.avatars.Count; k++)
                            {
                                if (gameManager.AvatarManager.avatars[k].peerId != projectile.peer)
                                {
                                    Vector3 position = gameManager.AvatarManager.avatars[k].character.center.position;
                                    Vector3 toProjectile = projectilePosition - position;
                                    toProjectile.y = 0;
                                    if (toProjectile.sqrMagnitude < effectRadiusSqr) {
                                        gameManager.EffectManager.CreateEffect("SkillHit", position + toProjectile * .3f, -1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a throw from the local side. It builds a packed id, picks a pooled or new object,
        /// shows the explosion marker and registers the projectile in both projectiles and
        /// pendingProjectiles. Items that are not projectiles are logged and ignored.
        /// </summary>
        internal void Launch(BulletTrajectory trajectory, int itemId, int avatarId, bool useStartDelay = true)
        {
            ConsumableItemData projectileData = (ConsumableItemData)Settings.Instance.itemSettings.Items[itemId].data;
            if (!projectileData.Projectile)
            {
                Debug.LogError("Player " + gameManager.LocalClient.name + ":" + gameManager.LocalClient.playerId + " wants to launch " + projectileData.name + " as projectile");
                return;
            }
            Instance projectilePrefab = GetProjectile(itemId, avatarId);
            // With useStartDelay, the item's Time setting delays the start; Update keeps the
            // object hidden and still until then.
            float startDelay = useStartDelay ? projectileData.Time : 0f;
            // The id packs the 8-bit counter, the avatar id shifted by 8 and the item id shifted
            // by 16. Example: counter 5, avatar 3, item 12 gives 5 | 768 | 786432 = 787205, which
            // AddProjectile splits back into item 12 and peer 3. The peer only decodes correctly
            // in the range 0 to 255.
            Projectile projectile = new Projectile
            {
                id = (++index & 0xff) | (avatarId << 8) | (itemId << 16),
                itemId = itemId,
                peer = avatarId,
                startTime = startDelay + gameManager.GameTime,
                transform = projectilePrefab.transform,
                endEffect = projectilePrefab.endEffect,
                trajectory = trajectory,
                fadeTime = projectileData.ProjectileFadeTime
            };
            CheckShowExplosionMarker(projectile);
            projectile.transform.localRotation = Quaternion.LookRotation(trajectory.direction);
            projectile.transform.localPosition = trajectory.startPosition;
            // Ordinary projectiles stay hidden until their start time. For dash and roll, the
            // transform is the avatar's own character, which is kept visible.
            projectile.transform.gameObject.SetActive(projectileData.Dash || projectileData.Roll);
            projectiles.Add(projectile);
            pendingProjectiles.Add(projectile);
        }

        /// <summary>
        /// Registers a projectile whose id was already encoded elsewhere. Item and peer are decoded
        /// from that id, and the given start time is used as is. It returns without doing anything
        /// for unknown items, missing or dead owners, non-consumables and consumables that are not
        /// projectiles. Nothing is added to pendingProjectiles.
        /// </summary>
        internal void AddProjectile(int id, float startTime, BulletTrajectory trajectory)
        {
            int itemId = id >> 16;
            int peer = (id >> 8) & 0xff;
            if (itemId < 0 || itemId >= Settings.Instance.itemSettings.Items.Length)
            {
                Debug.LogError("Unknown item " + itemId + " launched as projectile");
                return;
            }
            AvatarController avatarController = gameManager.AvatarManager.GetAvatar(peer);
            if (avatarController == null || avatarController.Health <= 0)
            {
                return;
            }
            if (Settings.Instance.itemSettings.Items[itemId].data is not ConsumableItemData projectileData)
            {
                Debug.LogError("Item " + itemId + " is not a consumable and can't be a projectile");
                return;
            }
            if (!projectileData.Projectile)
            {
                PlayerInfo player = gameManager.GetClient(avatarController.peerId);
                if (player != null)
                {
                    Debug.LogError("Player "+player.name+":"+player.playerId+":"+(avatarController.IsBot ? "bot" : "notbot")+" wants to launch "+projectileData.name+" as projectile");
                }
                else
                {
                    Debug.LogError("Unknown Player wants to launch " + projectileData.name + " as projectile");
                }
                return;
            }
            // Placement happens before the Projectile is built; unlike Launch, the object's active
            // state is not changed here.
            Instance projectilePrefab = GetProjectile(itemId, peer);
            projectilePrefab.transform.localRotation = Quaternion.LookRotation(trajectory.direction);
            projectilePrefab.transform.localPosition = trajectory.startPosition;
            Projectile projectile = new Projectile
            {
                id = id,
                itemId = itemId,
                peer = peer,
                startTime = startTime,
                transform = projectilePrefab.transform,
                endEffect = projectilePrefab.endEffect,
                trajectory = trajectory,
                fadeTime = projectileData.ProjectileFadeTime
            };
            CheckShowExplosionMarker(projectile);
            projectiles.Add(projectile);
        }

        /// <summary>
        /// Finds a projectile by its packed id, moves it to the given position and destroys it with
        /// its effect. Its id and position parameters match the fields of PendingInterruption.
        /// Unknown ids are ignored.
        /// </summary>
        internal void DestroyProjectile(int id, Vector3 position)
        {
            for (int i = 0; i < this.projectiles.Count; i++)
            {
                if (this.projectiles[i].id == id)
                {
                    projectiles[i].transform.localPosition = position;
                    DestroyProjectile(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Carries out a projectile's effect at its current position. Damage and Puddle kill nearby
        /// avatars and destroy vehicles in range (except in the tutorial), play the explosion and
        /// noise, hide the object and trigger the owner's ProcessExplosion if that has not run yet.
        /// </summary>
        private void ApplyEffect(Projectile projectile)
        {
            Vector3 pos = projectile.transform.localPosition;
            ConsumableItemData projectileData = (ConsumableItemData)Settings.Instance.itemSettings.Items[projectile.itemId].data;
            switch (projectileData.effect)
            {
                case ConsumableEffect.Damage:
                case ConsumableEffect.Puddle:
                {
                    if (gameManager.gameMode != GameManager.GameMode.Tutorial)
                    {
                        #region Damage avatars
                        foreach (AvatarController avatarController in gameManager.AvatarManager.avatars)
                        {
                            if (avatarController != gameManager.AvatarManager.LocalAvatar)
                            {
                                if (avatarController.Health > 0)
                                {
                                    if (Vector3.Distance(pos, avatarController.character.transform.position) <= projectileData.EffectRadius)
                                    {
                                        // Every living non-local avatar inside the radius dies
                                        // outright. The death impulse points away from the blast,
                                        // lifted by 3 units and scaled to length 30. A bot this
                                        // client runs then enters the bot-death log, the thrower
                                        // its killer (its second death notice is ignored).
                                        avatarController.OnDeath((avatarController.character.transform.position - pos + new Vector3(0, 3, 0)).normalized * 30);
                                        if (avatarController.IsBot && avatarController.peerId == gameManager.AvatarManager.LocalAvatarId)
                                        {
                                            gameManager.BotManager.KillBot(projectile.peer, avatarController.id, projectile.itemId);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region Damage Vehicles

                        // Vehicle ids are gathered first so that DestroyVehicle is not called
                        // while the same dictionary is being enumerated.
                        Dictionary<int, Vehicle.Vehicle> vehicles = gameManager.VehicleManager.vehicles;

                        List<int> vehiclesToDestroy = new List<int>();

                        foreach (var vehicle in vehicles.Values)
                        {
                            if (Vector3.Distance(pos, vehicle.gameObject.transform.position) <= projectileData.EffectRadius)
                            {
                                vehiclesToDestroy.Add(vehicle.Id);
                            }
                        }

                        foreach (var vehicleId in vehiclesToDestroy)
                        {
                            gameManager.VehicleManager.DestroyVehicle(vehicleId);
                        }

                        #endregion
                    }

                    // The explosion visual only appears for Damage items that actually deal health
                    // damage. Puddle items skip it.
                    if (projectileData.EffectHealth > 0 && projectileData.effect == ConsumableEffect.Damage)
                    {
                        // Casts up to 10 units down on layer mask 1 (the Default layer) so the
                        // explosion sits on the ground. With no hit, the mid-air position is kept.
                        if (Physics.Raycast(pos, Vector3.down, out var raycastHit, 10f, 1))
                        {
                            pos = raycastHit.point;
                        }
                        gameManager.EffectManager.CreateExplosion(pos, projectileData.EffectRadius, projectile.peer != gameManager.AvatarManager.LocalAvatarId);
                        // An explosion hidden by fog of war is still announced as noise, flagged
                        // by whether the thrower is the local avatar.
                        if (!gameManager.FogOfWarManager.PointIsVisible(pos))
                        {
                            gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Explosion, pos, projectile.peer == gameManager.AvatarManager.LocalAvatarId);
                        }
                    }
                    // Objects without a fade time are hidden here. Fading ones stay visible until
                    // Update retires them.
                    if (projectile.fadeTime <= 0)
                    {
                        projectile.transform.gameObject.SetActive(projectileData.Dash || projectileData.Roll);
                        projectile.endEffect?.SetActive(false);
                    }
                    AvatarController avatar = gameManager.AvatarManager.GetAvatar(projectile.peer);
                    // Covers the local owner's projectiles that end without having sent their
                    // explosion, such as a stop-on-hit collision. The explosionSent flag prevents
                    // a second round of damage.
                    if (gameManager.AvatarManager.LocalAvatar != null && avatar != null && avatar.peerId == gameManager.AvatarManager.LocalAvatar.peerId && !projectile.explosionSent)
                    {
                        ProcessExplosion(projectile);
                        projectile.explosionSent = true;
                    }
                    break;
                }
                default:
                    Debug.LogError("Consumable with effect " + projectileData.effect + " can't be a projectile");
                    break;
                // Scanning and Mine projectiles do nothing on impact in this method.
                case ConsumableEffect.Scanning:
                case ConsumableEffect.Mine:
                    break;
            }
        }

        /// <summary>
        /// Removes the entry at projectileIndex by moving the last entry into its slot, which is
        /// O(1) but changes the list order. It then optionally applies the effect and parks the
        /// object for fading, pools it, or destroys it.
        /// </summary>
        private void DestroyProjectile(int projectileIndex, bool applyEffect = true)
        {
            Projectile projectile = projectiles[projectileIndex];
            projectiles[projectileIndex] = projectiles[projectiles.Count - 1];
            projectiles.RemoveAt(projectiles.Count - 1);
            if (applyEffect)
            {
                ApplyEffect(projectile);
            }
            // fadeTime becomes absolute: current game time plus the item's fade duration.
            Instance projectileToPool = new Instance
            {
                transform = projectile.transform,
                endEffect = projectile.endEffect,
                poolIndex = projectile.itemId,
                fadeTime = gameManager.GameTime + projectile.fadeTime
            };
            
            // A fading object switches its model children's rigidbodies to non-kinematic so the
            // pieces fall under physics until Update removes it.
            if (projectile.fadeTime > 0)
            {
                projectilesToFade.Add(projectileToPool);
                Transform tr = projectile.transform.Find("model");
                if (tr && tr.childCount > 0)
                {
                    for (int i = 0; i < tr.childCount; i++)
                    {
                        var rigidbody = tr.GetChild(i).GetComponent<Rigidbody>(); 
                        if (rigidbody != null)
                        {
                            rigidbody.isKinematic = false;
                        }
                    }
                }
            }
            else if (projectilePool.Length > projectile.itemId)
            {
                // The pool is keyed by itemId. An object pushed here is not deactivated by this
                // method; ApplyEffect hides it when the effect runs.
                Stack<Instance> pool = projectilePool[projectile.itemId];
                if (pool != null)
                {
                    pool.Push(projectileToPool);
                    return;
                }
                ConsumableItemData projectileData = (ConsumableItemData)Settings.Instance.itemSettings.Items[projectile.itemId].data;
                // For dash and roll, the transform belongs to the avatar's character, so it must
                // never be destroyed.
                if (!projectileData.Dash && !projectileData.Roll)
                {
                    GameObject.Destroy(projectile.transform.gameObject);
                }
            }
        }

        /// <summary>
        /// Tests whether any living avatar other than excludeAvatar lies within radius of the
        /// segment from position0 to position1, using point-to-segment distance. Example: segment
        /// (0,0,0) to (4,0,0), avatar at (2,0,1.5): dot 8 lies between 0 and 16, so dir becomes
        /// (0,0,1.5) with squared length 2.25, which is within radius 2 (squared 4), so it returns
        /// true.
        /// </summary>
        internal bool CheckAvatarsNearLine(Vector3 position0, Vector3 position1, float radius, bool dash, int excludeAvatar)
        {
            float radiusSqr = radius * radius;
            Vector3 line = position1 - position0;
            float lengthSqr = line.sqrMagnitude;
            // The reciprocal is computed once so each avatar's projection needs only a multiply.
            float inverseLengthSqr = 1 / lengthSqr;
            for (int i = 0; i < this.gameManager.AvatarManager.avatars.Count; i++)
            {
                AvatarController avatar = this.gameManager.AvatarManager.avatars[i];
                if (avatar.id != excludeAvatar && avatar.Health > 0 && avatar.CurrentState != AvatarController.State.Dead)
                {
                    Vector3 point = dash ? avatar.character.transform.position : avatar.character.center.position;
                    Vector3 dir = point - position0;
                    float dot = Vector3.Dot(dir, line);
                    // A projection past the end is measured from position1. One before the start
                    // is left measured from position0. Anything between has its along-line part
                    // removed, leaving the perpendicular offset.
                    if (dot >= lengthSqr)
                    {
                        dir = point - position1;
                    }
                    else if (dot > 0f)
                    {
                        dir -= line * (dot * inverseLengthSqr);
                    }

                    if (dir.sqrMagnitude <= radiusSqr)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The owner's damage pass. Each living avatar other than the thrower within EffectRadius
        /// of the last flight segment gets damage scaled by distance. Bots are hit directly or by
        /// request, and human victims are queued in pendingDamage. Mines then get the blast, and
        /// Puddle items lay a new mine.
        /// </summary>
        private void ProcessExplosion(Projectile projectile)
        {
            ConsumableItemData projectileData = (ConsumableItemData)Settings.Instance.itemSettings.Items[projectile.itemId].data;
            float effectRadiusSqr = projectileData.EffectRadius * projectileData.EffectRadius;
            Vector3 segment = projectile.transform.localPosition - projectile.prevPosition;
            float segmentLengthSqr = segment.sqrMagnitude;
            float inverseSegmentLengthSqr = 1 / segmentLengthSqr;
            for (int i = 0; i < gameManager.AvatarManager.avatars.Count; i++)
            {
                AvatarController victimAvatar = gameManager.AvatarManager.avatars[i];
                if (victimAvatar.CurrentState != AvatarController.State.Dead && victimAvatar.id != projectile.peer)
                {
                    if (victimAvatar.id != projectile.peer || (!projectileData.Dash && !projectileData.Roll))
                    {
                        // Dash and roll measure to the character's local position, other
                        // projectiles to its center. The segment is the one stored by the last
                        // Update step.
                        Vector3 position = projectileData.Dash || projectileData.Roll ? victimAvatar.character.transform.localPosition : victimAvatar.character.center.position;
                        Vector3 dir = position - projectile.prevPosition;
                        float dot = Vector3.Dot(dir, segment);
                        if (dot >= segmentLengthSqr)
                        {
                            dir = position - projectile.transform.localPosition;
                        }
                        else if (dot > 0f)
                        {
                            dir -= segment * (dot * inverseSegmentLengthSqr);
                        }
                        if (dir.sqrMagnitude <= effectRadiusSqr)
                        {
                            #region Calculate damage
                            float damage;
                            // When the full-damage radius is larger than EffectRadius, every
                            // victim takes the full EffectHealth. Otherwise damage falls linearly
                            // from EffectHealth at MaxHealthEffectRadius to MinEffectHealth at
                            // EffectRadius. Example: 100 and 20 over radii 1 and 5 gives 60 at
                            // distance 3.
                            if (projectileData.MaxHealthEffectRadius > projectileData.EffectRadius)
                            {
                                damage = projectileData.EffectHealth;
                            }
                            else
                            {
                                damage = Mathf.Lerp(projectileData.EffectHealth, projectileData.MinEffectHealth, Mathf.InverseLerp(projectileData.MaxHealthEffectRadius, projectileData.EffectRadius, dir.magnitude));
                            }

                            AvatarController culpritAvatar = gameManager.AvatarManager.GetAvatar(projectile.peer);
                            if (culpritAvatar != null && culpritAvatar.GetItemModifier(projectile.itemId, out ItemModifier itemModifier))
                            {
                                damage += itemModifier.damage;
                            }
                            // The victim's explosive-damage attribute is a percentage of the
                            // item's base EffectHealth, not of the distance-scaled damage.
                            // Example: a value of 10 on a 100-health item adds 10.
                            float explosiveDamageBonus = victimAvatar.attributes.GetCalculatedValue(AttributeType.RelativeTakenExplosiveDamageBonus) * 0.01f * projectileData.EffectHealth;
                            float totalDamage = damage + explosiveDamageBonus;
                            // Negative totals are raised to zero; positive totals pass through
                            // unchanged.
                            totalDamage = Mathf.Clamp(totalDamage, 0, totalDamage);
                            #endregion
                            #region Send damage label
                            if (projectile.peer == gameManager.AvatarManager.LocalAvatarId && victimAvatar.Visible)
                            {
                                gameManager.EffectManager.CreateDamageLabel(projectile.prevPosition, position + Vector3.up, (int)totalDamage, false);
                            }
                            #endregion
                            // A bot is hit directly when the local avatar's peerId equals the
                            // bot's; otherwise a hit request is sent. With no local avatar, bot
                            // hits are skipped.
                            if (victimAvatar.IsBot)
                            {
                                if (gameManager.AvatarManager.LocalAvatar != null)
                                {
                                    if (gameManager.AvatarManager.LocalAvatar.peerId == victimAvatar.peerId)
                                    {
                                        gameManager.BotManager.HitBot(projectile.peer, victimAvatar, projectile.itemId, (int)totalDamage, projectileData.buff != 0, false);
                                    }
                                    else
                                    {
                                        gameManager.RequestHitBot(victimAvatar.id, projectile.peer, projectile.itemId, (int)totalDamage, 0, projectileData.buff != 0);
                                    }
                                }
                            }
                            else
                            {
                                // Human victims are only queued here; other code reads
                                // pendingDamage and applies the damage.
                                pendingDamage.Add(new PendingDamage
                                {
                                    culprit = projectile.peer,
                                    victimAvatar = victimAvatar.id,
                                    damage = (int)totalDamage,
                                    buff = projectileData.buff != 0,
                                    itemId = projectile.itemId
                                });
                            }
                        }
                    }
                }
            }

            // Mines near the blast receive the item's full EffectHealth, not the per-victim
            // damage.
            gameManager.mineManager.Explosion(projectile.peer, (int)projectileData.EffectHealth, projectile.transform.localPosition, projectileData.EffectRadius);
            if (projectileData.effect == ConsumableEffect.Puddle)
            {
                gameManager.mineManager.SetMine(projectile.transform.localPosition, projectile.itemId, projectile.peer);
            }
        }

        /// <summary>
        /// Returns a ready, visible object for the item's base item, either popped from its pool or
        /// newly instantiated. Its fog factor is set by whether the thrower is remote. Dash and
        /// roll get the thrower's character transform instead; that peer's avatar must exist.
        /// </summary>
        private Instance GetProjectile(int itemId, int peer)
        {
            int baseItem = Settings.Instance.itemSettings.Items[itemId].baseItem;

            ConsumableItemData projectileData = (ConsumableItemData)Settings.Instance.itemSettings.Items[baseItem].data;
            if (projectileData.Dash || projectileData.Roll)
            {
                return new Instance
                {
                    transform = gameManager.AvatarManager.GetAvatar(peer).character.transform
                };
            }

            Instance result;
            // A pool that is empty or missing, or a base item beyond the pool array, falls back to
            // instantiating a new prefab.
            if (projectilePool.Length > baseItem)
            {
                Stack<Instance> pool = projectilePool[baseItem];
                if (pool != null && pool.Count > 0)
                {
                    result = pool.Pop();
                    result.transform.gameObject.SetActive(value: true);
                }
                else
                {
                    ItemData itemData = Settings.Instance.itemSettings.Items[baseItem].data;
                    result = InstantiateProjectile(itemData.name);
                }
            }
            else
            {
                ItemData itemData = Settings.Instance.itemSettings.Items[baseItem].data;
                result = InstantiateProjectile(itemData.name);
            }
            EffectManager.SetFogFactor(result.transform.gameObject, peer != gameManager.AvatarManager.LocalAvatarId);
            if (result.endEffect != null)
            {
                EffectManager.SetFogFactor(result.endEffect, peer != gameManager.AvatarManager.LocalAvatarId);
            }
            return result;
        }

        /// <summary>
        /// Loads the prefab under Prefabs named by the part of the item name before the first
        /// underscore, and records its "effect" child as the end effect. Example: "grenade_big"
        /// loads "Prefabs/grenade". A name that starts with an underscore or has none is used
        /// whole.
        /// </summary>
        private Instance InstantiateProjectile(string name)
        {
            var index = name.IndexOf('_');
            if (index > 0)
            {
                name = name.Substring(0, index);
            }
            
            var projectile = Resources.Load<Transform>("Prefabs/" + name);
            Transform transform;
            try
            {
                // If the load returned nothing, Instantiate throws ArgumentException, which is
                // caught below.
                transform = GameObject.Instantiate(projectile);
                transform.gameObject.name = name;
            }
            catch (System.ArgumentException ex)
            {
                // The failure is logged, and in multiplayer it is also reported as an analytics
                // error event before the "rocket" prefab is used instead.
                Debug.LogWarning(ex.Message + ", prefab name: " + name + ", stackTrace: " + ex.StackTrace);
                
                if (gameManager is MultiplayerGameManager multiplayerGameManager)
                {
                    var analyticsData = new AnalyticsData("Error");
                    analyticsData.AddParam("stackTrace", ex.StackTrace);
                    analyticsData.AddParam("msg", ex.Message + ", Prefab name: " + name);
                    multiplayerGameManager.gameNetwork.SendAnalyticsEvent(analyticsData);
                }
                return InstantiateProjectile("rocket");
            }
            Instance instance = new()
            {
                transform = transform,
                endEffect = transform.Find("effect")?.gameObject
            };
            return instance;
        }

        /// <summary>
        /// Shows the explosion indicator along the trajectory for items that have
        /// showExplosionMarker set. The indicator's time is flight distance divided by
        /// ProjectileSpeed; start delay and EffectDelay are not included.
        /// </summary>
        private void CheckShowExplosionMarker(Projectile projectile)
        {
            var trajectory = projectile.trajectory;
            ConsumableItemData projectileData = Settings.Instance.itemSettings.GetItem(projectile.itemId) as ConsumableItemData;
            if (!projectileData || !projectileData.showExplosionMarker)
            {
                return;
            }
            float time = trajectory.distance / projectileData.ProjectileSpeed;
            explosionIndicators.ShowIndicator(trajectory, projectileData.EffectRadius, time);
        }

        /// <summary>
        /// One live projectile. It holds its packed id, owner peer, trajectory and flight progress,
        /// plus the timing values Update checks each frame.
        /// </summary>
        internal class Projectile
        {
            public int id;
            public int itemId;
            public int peer;
            public float startTime;
            public Transform transform;
            public GameObject endEffect;
            public BulletTrajectory trajectory;
            public float currentDistance;
            public bool explosionSent;
            public Vector3 prevPosition;
            public float fadeTime;
            /// <summary>
            /// The sentinel means no effect is scheduled yet. Update lowers it when the projectile
            /// reaches the end of its path.
            /// </summary>
            public float effectTime = 1000000f;

            /// <summary>
            /// Height above the straight line is the trajectory's a times distance squared plus b
            /// times distance, so it is zero at distance 0. The other overload evaluates the same
            /// curve at any distance, for example the endpoint.
            /// </summary>
            public Vector3 CalculatePosition()
            {
                float height = (trajectory.a * this.currentDistance + trajectory.b) * currentDistance;
                return this.trajectory.startPosition + this.trajectory.direction * currentDistance + Vector3.up * height;
            }

            public Vector3 CalculatePosition(float distance)
            {
                float height = (trajectory.a * distance + trajectory.b) * distance;
                return this.trajectory.startPosition + this.trajectory.direction * distance + Vector3.up * height;
            }
        }

        /// <summary>
        /// A scene object with its optional end effect, whether pooled, in use or fading. poolIndex
        /// picks the pool it returns to, and fadeTime is the absolute game time at which a fading
        /// object is retired.
        /// </summary>
        private struct Instance
        {
            public Transform transform;

            public GameObject endEffect;

            public float fadeTime;

            public int poolIndex;
        }

        /// <summary>
        /// Damage the owner dealt to a human avatar, recorded by culprit and victim ids with an
        /// integer amount and the item's buff flag.
        /// </summary>
        internal struct PendingDamage
        {
            public int culprit;

            public int victimAvatar;

            public int damage;

            public bool buff;

            public int itemId;
        }

        /// <summary>
        /// A projectile that stopped on a hit, given by its packed id and the position where it
        /// stopped.
        /// </summary>
        internal struct PendingInterruption
        {
            public int projectileId;

            public Vector3 position;
        }
    }
}
