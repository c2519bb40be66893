/*
 * Runs the computer-controlled avatars of a match from this client. It spawns bots over time, with
 * gear scaled to game time, ticks their buffs, picks a strategy (loot, chase, attack-move,
 * retreat, ambush) and turns it into NavMeshAgent paths or direct moves, weapon buttons and
 * consumable launches. Bots created by InitBot live in `bots` and get the full AI. Bots created by
 * InitRemoteBot live in `remoteBots` and are only steered away from the local avatar, then killed
 * when their updates stop. Update advances everything by Time.deltaTime; for each local bot it
 * calls ProcessAI, which may call DoThink and one Do* strategy method, and then ProcessBotView,
 * which applies the resulting look, velocity, buttons and consumable choice to the
 * AvatarController. Damage reaches bots through HitBot and ExplodeBots, and kills go through
 * KillBot into botDeathLog and BotPacketId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.Game.Trajectories;
using Client.Game.Zone;
using Client.Lobby.CharCustomization;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace Client.Game
{
    /// <summary>
    /// The constructor looks up scene objects by name, so an instance can only be built once the
    /// BotWayPoints and ChestSpawnPoints objects exist in the loaded scene.
    /// </summary>
    public class BotManager
    {
        /// <summary>
        /// ProcessAI sends Retreat, SeekLoot, Chase, AttackMove and Ambush to their Do* methods;
        /// any other value reaches the switch's default and plans nothing that tick.
        /// </summary>
        public enum BotStrategy
        {
            SeekLoot,
            Chase,
            AttackMove,
            Retreat,
            Ambush,
            StandBy,
            Move
        }

        public enum BotTemperament
        {
            Agressive,
            Stealth
        }

        /// <summary>
        /// Per-bot state shared by Update, ProcessAI, the Do* strategy methods and ProcessBotView.
        /// The strategy methods write intents (target, look, offsetVector, fire, consumable,
        /// isSeat, wantSprint), and ProcessBotView applies them to the avatar and agent in the same
        /// frame.
        /// </summary>
        public class BotController
        {
            public BotStrategy strategy;
            public AvatarController avatarController;
            public NavMeshAgent navAgent;

            public string name;

            /// <summary>
            /// Avatar id the bot is attacking; -1 means none. Remote bots use -10 to mark that
            /// their escape path has already been requested.
            /// </summary>
            public int targetId;
            /// <summary>
            /// Last velocity used in direct-move mode (navEnabled false); ProcessBotView eases it
            /// toward offsetVector times speed.
            /// </summary>
            public Vector3 velocity;
            /// <summary>
            /// Base movement speed taken from GetModifiedVelocityAttribute, refreshed on each AI
            /// tick.
            /// </summary>
            public float speed;
            /// <summary>
            /// Fire intent written by DoChase and cleared at the start of every ProcessAI tick;
            /// ProcessBotView presses Fire only when the target is at least 3 units away, and melee
            /// otherwise.
            /// </summary>
            public bool fire;

            /// <summary>
            /// Desired facing; ProcessBotView turns the avatar's WishDirection toward it a little
            /// each frame.
            /// </summary>
            public Vector3 look;
            /// <summary>
            /// Direction for direct steering, built by DoChase from an approach or back-off part
            /// plus a sideways strafe part; ProcessBotView multiplies it by speed.
            /// </summary>
            public Vector3 offsetVector;
            /// <summary>
            /// World point the current strategy paths to.
            /// </summary>
            public Vector3 target;

            /// <summary>
            /// True: the agent follows its computed path. False: ProcessBotView moves the agent
            /// itself with offsetVector through NavMeshAgent.Move.
            /// </summary>
            public bool navEnabled;

            /// <summary>
            /// Time accumulator for each buff slot, indexed by BuffType value; the 16 slots match
            /// the buff loop in Update, and time left over below one period carries into the next
            /// frame.
            /// </summary>
            public float[] buffTime = new float[16];
            /// <summary>
            /// Item id the bot wants to use next, or -1 for none; ProcessBotView uses it once
            /// consumableTimer runs out and then resets it to -1.
            /// </summary>
            public int consumable = -1;

            /// <summary>
            /// DoChase countdown; while it is positive the bot only aims and fires and does not
            /// re-plan its movement.
            /// </summary>
            public float reactionTimer;
            /// <summary>
            /// Time spent within 3.2 units of loot items; a pickup happens at 1.5 s.
            /// </summary>
            public float lootTimer;
            /// <summary>
            /// Chest-opening progress; it advances by five times the frame time because it is only
            /// updated on every fifth frame.
            /// </summary>
            public float chestTimer;
            /// <summary>
            /// Same five-frame scaled accumulator, for standing on an unvisited loot point.
            /// </summary>
            public float visitTimer;
            /// <summary>
            /// Countdown before a queued consumable may be used; it is set to 2 s after each use
            /// and held at 2 s while the avatar kneels.
            /// </summary>
            public float consumableTimer = 3f;
            /// <summary>
            /// When it drops below zero the strafe side flips and the timer restarts at 11 reaction
            /// times, which is 3.3 to 8.8 s.
            /// </summary>
            public float strafeTimer = 4f;
            /// <summary>
            /// Time since the last DoThink. Changes in perception add to it, 99 forces a rethink on
            /// the next tick, and negative values postpone the rethink.
            /// </summary>
            public float strategyTimer = 3f;
            /// <summary>
            /// Time since the strategy last planned its path; the Do* methods re-plan after 2 to 5
            /// s, and 99 forces a re-plan at once.
            /// </summary>
            public float tacticTimer = 3f;
            /// <summary>
            /// Cooldown before the bot may swap weapons again; it is set to 2 s after each
            /// SwitchWeapon.
            /// </summary>
            public float switchTimer = 3f;
            /// <summary>
            /// A new sprint may start only once this reaches zero; ProcessBotView sets it to 2 s
            /// whenever an active sprint is stopped.
            /// </summary>
            public float sprintTimer = 3f;

            /// <summary>
            /// Side of the sidestep DoChase adds while the target is in sight.
            /// </summary>
            public bool strafeLeft;
            /// <summary>
            /// Remote bots only: set once their escape waypoint has been chosen, so the choice runs
            /// on the first handled frame only.
            /// </summary>
            public bool goAway;
            /// <summary>
            /// Set after death items were dropped and OnDeath was called; both bot loops in Update
            /// skip the bot from then on.
            /// </summary>
            public bool deathProcessed;
            public float bravery;

            public bool retreat;
            /// <summary>
            /// Crouch request that becomes the Seat button in ProcessBotView. ProcessAI clears it
            /// on every tick and DoAmbush sets it again; a set value makes DoThink choose Ambush.
            /// </summary>
            public bool isSeat;
            /// <summary>
            /// Sprint intent, cleared on every AI tick and set by the strategy; ProcessBotView
            /// turns it into a real sprint only when stamina and sprintTimer allow.
            /// </summary>
            public bool wantSprint;

            /// <summary>
            /// Heading for a chest or loot item. ProcessAI clears it at the start of each tick, and
            /// DoThink may set it again for Chase or Retreat within the same tick.
            /// </summary>
            public bool wantItem;
            /// <summary>
            /// Rolled with a 35% chance at each DoThink; when set, DoChase fires at a kneeling
            /// target only from within 3 units.
            /// </summary>
            public bool wantFinish;

            /// <summary>
            /// The bot is parked and not simulated until it is placed at a bush point near the
            /// player, or at a spawn point once the late phase has begun.
            /// </summary>
            public bool surpriseAmbush;

            /// <summary>
            /// Non-bot avatars within 35 units, without the local avatar; while the list is empty,
            /// before that removal, aloneTimer grows.
            /// </summary>
            public List<int> nearAvatars = new List<int>();

            public Queue<string> botMinds = new Queue<string>(64);

            /// <summary>
            /// The three previous-tick values below are compared with the current ones; any change
            /// moves the next rethink closer.
            /// </summary>
            public float oldHp;
            public int oldDetectedAvatars;
            public int oldAttackingAvatars;
            /// <summary>
            /// Clamped to 0 to 10 s; a bot that reaches 10 before the late phase is killed by
            /// Update.
            /// </summary>
            public float aloneTimer;

            /// <summary>
            /// LootManager key of the item being approached, or -1; while it is set, ProcessAI
            /// scans for pickups within reach each tick.
            /// </summary>
            public int targetItemIntance = -1;

            /// <summary>
            /// Avatars within 25 units that count as detected, rebuilt on each AI tick.
            /// </summary>
            public List<int> detectedAvatars = new List<int>();
            /// <summary>
            /// Avatars within 20 units that are not hidden and have no Default-layer geometry
            /// between their eye height and the bot's.
            /// </summary>
            public List<int> visibleAvatars = new List<int>();

            public List<int> detectedItems = new List<int>();
            public List<int> detectedChests = new List<int>();
            /// <summary>
            /// Indices of the up to three most recently visited ChestSpawnPoints children;
            /// GetUnvisitedLootPoint skips them.
            /// </summary>
            public List<int> visitedLootPoints = new List<int>();

            /// <summary>
            /// Shooter id mapped to the Time.time of its last hit on this bot, written by HitBot.
            /// </summary>
            internal Dictionary<int, float> lastDamageFrom = new Dictionary<int, float>();
            /// <summary>
            /// Item id mapped to the time its cooldown counts from. A consumable is used only once
            /// this value plus its Cooldown has passed, so InitBot seeds some entries with random
            /// offsets to stagger the first uses.
            /// </summary>
            public Dictionary<int, float> itemUseTime = new Dictionary<int, float>(16);

            /// <summary>
            /// Multiplier that ProcessAI applies to the agent speed; it follows the wantSprint
            /// intent, not whether the avatar is actually sprinting.
            /// </summary>
            public float GetSprintSpeedMultuiplier()
            {
                if (wantSprint)
                {
                    return Settings.Instance.playerSettings.sprintAdd;
                }

                return 1f;
            }
        }

        /// <summary>
        /// Kill record added by KillBot, holding the victim's character type as returned by
        /// BotDeath.
        /// </summary>
        internal class BotDeathLog
        {
            public int killerId;
            public int victimId;
            public int weaponId;

            public CharacterType victimCharacterType;
        }

        internal readonly GameManager gameManager;
        /// <summary>
        /// Bots simulated by this client: their AI, buffs and damage all run here.
        /// </summary>
        internal readonly List<BotController> bots = new List<BotController>(32);
        /// <summary>
        /// Bots added through InitRemoteBot. Update only steers them away from the local avatar
        /// when their updates stall, and kills them after 15 s without updates.
        /// </summary>
        internal readonly List<BotController> remoteBots = new List<BotController>(32);

        /// <summary>
        /// Avatar ids at or above this value are bots. Local bots get 200 + 50 × local avatar id +
        /// spawn index, so local id 2 and spawn index 3 give 303.
        /// </summary>
        internal const int BotAvatarIdOffset = 200;

        /// <summary>
        /// Spawn counter used for ids. After its increment, values below 4 mark the first three
        /// bots, which get half health in easy mode.
        /// </summary>
        private int botInstanceId;
        /// <summary>
        /// Number of local bots to spawn in total; Update keeps spawning until botSpawnedCount
        /// reaches it.
        /// </summary>
        internal int BotCount;
        private int botSpawnedCount;
        /// <summary>
        /// Incremented with each logged bot death.
        /// </summary>
        internal int BotPacketId;

        /// <summary>
        /// Spawn pacing. A spawn attempt needs this above 10, and it restarts at 0 after each
        /// attempt (7.27 in the late phase, so about 2.7 s apart). It is held at 2 while there is
        /// no local avatar, so the first spawn comes 8 s after the local avatar appears.
        /// </summary>
        private float initTimer = 8f;

        internal List<BotDeathLog> botDeathLog = new List<BotDeathLog>(16);

        /// <summary>
        /// Escape waypoint shared by all remote bots; it is overwritten each time a remote bot
        /// picks its target.
        /// </summary>
        internal Vector3 botFakeTarget = Vector3.zero;

        /// <summary>
        /// Waypoint children used for spawns and for attack, retreat and chase destinations.
        /// </summary>
        private Transform botWayPoints;
        /// <summary>
        /// Children of ChestSpawnPoints, used as loot destinations and tracked by index in
        /// visitedLootPoints.
        /// </summary>
        private Transform botLootPoints;
        /// <summary>
        /// Stealth zones with enableInvisible set, used as hide spots and ambush positions; entries
        /// are removed over time by RemoveBushPointsNear.
        /// </summary>
        private List<StealthAvatarZone> botBushPoints;

        /// <summary>
        /// Default and Vehicle layers, used by the strafe sphere casts in DoChase.
        /// </summary>
        private int collisionMask;

        /// <summary>
        /// Static because the static CalculatePorabolicTrajectory uses it; every BotManager
        /// constructor writes it again.
        /// </summary>
        private static int trajectoryLayerMask;

        /// <summary>
        /// Lerps between the min and max damage multipliers by the square of the share of players
        /// already gone. With 100 players and 25 alive, t = 0.75 and the lerp factor is 0.5625.
        /// </summary>
        internal float BotPowerMultiplier
        {
            get
            {
                float t = 1f - Mathf.Clamp01((float)gameManager.alivePlayersCount / ((float)Settings.Instance.totalPlayerCount));
                float aliveMult = t * t;
                return Mathf.Lerp(Settings.Instance.botSettings.botDamageMultiplierMin, Settings.Instance.botSettings.botDamageMultiplierMax, aliveMult);
            }

            set
            {
            }
        }

        /// <summary>
        /// GameObject.Find returns null for a missing name, so both named objects must exist or
        /// reading .transform fails here.
        /// </summary>
        internal BotManager(GameManager gameManager)
        {
            // Inverted mask: every layer except the listed ones, so trajectory casts pass through
            // vehicles, players, items, shields and similar colliders.
            trajectoryLayerMask = ~UnityEngine.LayerMask.GetMask("Vehicle", "VehicleBody", "Ignore Raycast", "Bounding", "Shield", "Item", "Player", "PlayerHitCollider");
            collisionMask = UnityEngine.LayerMask.GetMask("Default", "Vehicle");
            botWayPoints = GameObject.Find("BotWayPoints").transform;
            botLootPoints = GameObject.Find("ChestSpawnPoints").transform;
            this.gameManager = gameManager;
            // Only zones with invisibility enabled are kept.
            botBushPoints = UnityEngine.Object.FindObjectsOfType<StealthAvatarZone>().Where(p => p.enableInvisible).ToList();
        }

        /// <summary>
        /// Ignores victims below the bot id range. The death is played through BotDeath even
        /// without a living local avatar, but the kill is logged, and BotPacketId incremented, only
        /// while the local avatar exists and is not dead.
        /// </summary>
        internal void KillBot(int killerId, int victimId, int weaponId, int damage = 0)
        {
            if (victimId >= BotAvatarIdOffset)
            {
                CharacterType ct = BotDeath(killerId, victimId, false, damage);

                if (gameManager.AvatarManager.LocalAvatar == null ||
                    gameManager.AvatarManager.LocalAvatar.CurrentState == AvatarController.State.Dead)
                {
                    return;
                }

                botDeathLog.Add(new BotDeathLog {killerId = killerId, victimId = victimId, victimCharacterType = ct, weaponId = weaponId});
                BotPacketId++;
            }
        }

        /// <summary>
        /// Plays the victim's death with an impulse from the killer. With isLocal set, a victim
        /// whose peerId is the local avatar id is skipped. Returns Bandit when nothing was played,
        /// which callers cannot tell apart from a real Bandit victim.
        /// </summary>
        internal CharacterType BotDeath(int killerId, int victimId, bool isLocal, int damage = 0)
        {
            AvatarController victim = gameManager.AvatarManager.GetAvatar(victimId);
            if (victim != null && (!isLocal || victim.peerId != gameManager.AvatarManager.LocalAvatarId))
            {
                Vector3 impulse = gameManager.GetDeathShotImpulse(gameManager.AvatarManager.GetAvatar(killerId), victim, damage, Vector3.zero);
                victim.OnDeath(impulse);
                return victim.CharacterType;
            }

            return CharacterType.Bandit;
        }

        /// <summary>
        /// The name comes from the match random seed plus the id. For id 200 alone, 0 to 99 is
        /// added at random, so that name can differ between calls.
        /// </summary>
        internal string PopBotName(int id)
        {
            ulong seed = gameManager.random.GetSeed() + (ulong) id;
            if (id == BotAvatarIdOffset)
            {
                seed += (ulong) Random.Range(0, 100);
            }

            return RandomUserGenerator.GenerateRandomUserName(seed);
        }


        /// <summary>
        /// Returns the stored name of a local bot and otherwise derives one with PopBotName;
        /// remoteBots is not searched.
        /// </summary>
        internal string GetBotName(int id)
        {
            for (int i = bots.Count - 1; i >= 0; --i)
            {
                if (bots[i].avatarController.id == id)
                {
                    return bots[i].name;
                }
            }

            return PopBotName(id);
        }


        /// <summary>
        /// Iterates backwards so RemoveAt does not skip the entry that moves into the freed index;
        /// comparing squared lengths avoids square roots.
        /// </summary>
        private void RemoveBushPointsNear(Vector3 pos, float distance)
        {
            float sqrDist = distance * distance;

            for (int i = botBushPoints.Count - 1; i >= 0; --i)
            {
                if ((botBushPoints[i].transform.position - pos).sqrMagnitude < sqrDist)
                {
                    botBushPoints.RemoveAt(i);
                }
            }
        }

        private float bushPointsCheckTimer = 1F;



        /// <summary>
        /// Per-frame entry point. Order: pacing timers, pruning bush points near the player,
        /// spawning, killing lonely bots before the late phase, remote bot upkeep, then for each
        /// local bot death handling, buff ticks, stun and ambush handling, and finally ProcessAI
        /// followed by ProcessBotView.
        /// </summary>
        internal void Update()
        {
            initTimer += Time.deltaTime;
            bushPointsCheckTimer -= Time.deltaTime;

            if (gameManager.AvatarManager.LocalAvatar == null)
            {
                initTimer = 2f;
            }


            // Every 3 s, bush points within 10 units of the living local avatar are dropped, so
            // hide points and ambush spots cannot come from places the player has already passed
            // close to.
            if ((gameManager.AvatarManager.LocalAvatar != null) && (gameManager.AvatarManager.LocalAvatar.CurrentState != AvatarController.State.Dead) && bushPointsCheckTimer <= 0F)
            {
                Vector3 localPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                RemoveBushPointsNear(localPos, 10f);
                bushPointsCheckTimer = 3f;
            }

            // Written as a loop, but each pass leaves initTimer below 10, so at most one bot is
            // spawned or revealed per frame.
            while ((gameManager.AvatarManager.LocalAvatar != null)
                   && (gameManager.AvatarManager.LocalAvatar.CurrentState != AvatarController.State.Dead) && botSpawnedCount < BotCount && initTimer > 10f)
            {
                initTimer = 0f;

                // After 190 s of game time the late phase runs: the first hidden ambusher is moved
                // to a spawn point inside the zone and set to chase; if there is none, a new bot
                // is spawned near the circle.
                if (gameManager.GameTime > 190f)
                {
                    if (!botPartyStarted)
                    {
                        // Set only here, inside the spawn loop, so it needs a living local avatar
                        // and bots still left to spawn. From then on lonely bots are not killed,
                        // loot points are not tracked, new spawns place more mines, and no new bot
                        // starts hidden.
                        botPartyStarted = true;
                    }

                    // With 7.27 the next attempt comes about 2.7 s later instead of 10 s.
                    initTimer = 7.27f;

                    bool found = false;
                    foreach (BotController bi in bots)
                    {
                        if (bi.surpriseAmbush)
                        {
                            bi.avatarController.character.transform.position = GetSpawnPoint(true);

                            bi.navAgent.enabled = true;

                            bi.surpriseAmbush = false;
                            bi.strategy = BotStrategy.Chase;
                            // A strategy timer of -5 postpones the first rethink to about 17 s,
                            // sooner if perception changes add to it; the tactic timer of -5 keeps
                            // DoChase from choosing a new target for 8.5 s.
                            bi.strategyTimer = -5f;
                            bi.tacticTimer = -5f;
                            bi.isSeat = true;

                            found = true;

                            break;
                        }
                    }

                    if (!found && InitBot(true) == null)
                    {
                        Debug.LogError("Cannot spawn a bot!");
                        break;
                    }

                    continue;
                }

                // Before 190 s, bots are added only while the list holds at most two.
                // encountersBehind is the expected encounter count for the game time minus how
                // many avatars the player has seen.
                float addBotChance = Random.value;
                int encountersBehind = GetDetectedAvatarsCount() - gameManager.AvatarManager.LocalAvatar.seenAvatars.Count;
                // At 60 s the expected count is 2: having seen 3 gives -1 and an 80% chance to
                // skip, 2 gives 0 and 55%, 1 gives 1 and 25%, none gives 2 and a spawn every time;
                // having seen 4 or more gives -2 and no spawn.
                if (bots.Count <= 2 && encountersBehind >= -1)
                {
                    if (encountersBehind < 0)
                    {
                        if (addBotChance < 0.8f)
                        {
                            break;
                        }
                    }
                    else if (encountersBehind < 1)
                    {
                        if (addBotChance < 0.55f)
                        {
                            break;
                        }
                    }
                    else if (encountersBehind < 2)
                    {
                        if (addBotChance < 0.25f)
                        {
                            break;
                        }
                    }

                    if (InitBot() == null)
                    {
                        Debug.LogError("Cannot spawn a bot!");
                        break;
                    }
                }
            }

            // Before the late phase, the first bot found alone for 10 s (aloneTimer's cap) is
            // killed, half the time by a mine-manager explosion at its position and half by 1000
            // self-damage through HitBot; the break limits this to one bot per frame.
            if (!botPartyStarted)
            {
                foreach (BotController bi in bots)
                {
                    if (bi.aloneTimer >= 10f)
                    {
                        if (Random.value < 0.5f)
                        {
                            gameManager.mineManager.Explosion(bi.avatarController.id, 1000, bi.avatarController.character.transform.localPosition, 3f);
                        }
                        else
                        {
                            HitBot(bi.avatarController.id, bi.avatarController, 0, 1000f, false);
                        }

                        break;
                    }
                }
            }

            float gameTime = gameManager.GameTime;

            // Runs backwards over the remote bots. A bot stays untouched while its updates are
            // under 3 s old and its owner's avatar is alive. After 15 s without updates it is
            // declared dead and drops loot. In between, this client steers it away.
            for (int i = remoteBots.Count - 1; i >= 0; --i)
            {
                BotController bot = remoteBots[i];
                if (bot.deathProcessed)
                {
                    continue;
                }

                if (bot.avatarController.lastReceivedTime > gameTime - 3f)
                {
                    // Looks up the avatar of the owning peer, not the bot, so a dead owner hands
                    // the bot to this client's escape steering even while its updates are fresh.
                    AvatarController avatarController = gameManager.AvatarManager.GetAvatar(bot.avatarController.peerId);
                    if (avatarController != null && avatarController.Health > 0 && avatarController.CurrentState != AvatarController.State.Dead)
                    {
                        if (bot.navAgent != null)
                        {
                            bot.navEnabled = false;
                        }

                        continue;
                    }
                }

                if (bot.avatarController.lastReceivedTime < gameTime - 15f)
                {
                    bot.deathProcessed = true;
                    bot.navEnabled = false;
                    CreateBotDeathItems(bot);
                    if (bot.avatarController.CurrentState != AvatarController.State.Dead)
                    {
                        bot.avatarController.OnDeath(Vector3.zero);
                    }

                    continue;
                }

                // Walks the waypoints in a cycle from a random start. It takes the first one more
                // than 80 units from the local avatar whose offsets from the local avatar and from
                // the bot have a dot product below -0.5 (roughly opposite directions). If none
                // qualifies, the first waypoint tried stays. Without a local avatar, only the
                // 80-unit distance from the bot itself counts.
                if (!bot.goAway)
                {
                    int size = botWayPoints.childCount;
                    Vector3 localAvatarPos = bot.avatarController.character.transform.position;
                    bool exists = false;
                    if (gameManager.AvatarManager.LocalAvatar != null)
                    {
                        localAvatarPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                        exists = true;
                    }
                    int wpStart = Random.Range(0, size);
                    for (int j = 0; j < size; j++)
                    {
                        int wpIndex = (wpStart + j) % size;
                        Vector3 pos = botWayPoints.GetChild(wpIndex).position;
                        if (j == 0)
                        {
                            botFakeTarget = pos;
                        }

                        if (Vector3.SqrMagnitude(pos - localAvatarPos) > 80f * 80f)
                        {
                            if (!exists || Vector3.Dot((pos - localAvatarPos), (pos - bot.avatarController.character.transform.position)) < -0.5f)
                            {
                                botFakeTarget = pos;
                                break;
                            }
                        }
                    }

                    bot.navAgent.enabled = true;
                    bot.navEnabled = true;
                    bot.goAway = true;
                }

                bot.navAgent.enabled = true;
                bot.navEnabled = true;

                // Escaping remote bots want sprint and get full stamina every frame.
                bot.speed = bot.avatarController.GetModifiedVelocityAttribute();

                if (bot.navAgent.isOnNavMesh || bot.navAgent.isOnOffMeshLink)
                {
                    bot.navAgent.isStopped = false;
                    bot.wantSprint = true;
                    bot.avatarController.stamina = 1f;

                    bot.look = bot.navAgent.velocity.normalized;
                    NavMeshPath navMeshPath = new NavMeshPath();
                    // The path is requested only while targetId is not -10, and a successful
                    // request sets it to -10, so each remote bot computes its path once;
                    // CalculatePath needs the agent on the NavMesh or on a link.
                    if (bot.targetId != -10 && bot.navAgent.CalculatePath(botFakeTarget, navMeshPath))
                    {
                        bot.navAgent.SetPath(navMeshPath);
                        bot.targetId = -10;
                    }
                }

                ProcessBotView(bot);
            }

            foreach (BotController bot in bots)
            {
                if (bot.deathProcessed)
                {
                    continue;
                }

                // The agent is disabled and set to null before loot drops and OnDeath; the
                // deathProcessed check above keeps later frames away from the null agent.
                if (bot.avatarController.Health <= 0 && !bot.deathProcessed)
                {
                    bot.deathProcessed = true;
                    bot.navAgent.enabled = false;
                    bot.navAgent = null;
                    CreateBotDeathItems(bot);
                    bot.avatarController.OnDeath(Vector3.zero);
                    continue;
                }

                // Process buffs
                for (int i = 0; i < 16; ++i)
                {
                    // Each of the 16 slots is read by its BuffType value; a slot goes on only
                    // while it is active, has ticks left and, for Invisibility, while the bot is
                    // not firing.
                    BuffInfo buffInfo = bot.avatarController.GetBuffInfo((BuffType) (byte) i);

                    if (!buffInfo.isActive)
                    {
                        buffInfo.isActive = false;
                        continue;
                    }

                    if (buffInfo.remainingTicks == 0)
                    {
                        buffInfo.isActive = false;
                    }

                    if (buffInfo.buffType == BuffType.Invisibility && bot.fire)
                    {
                        buffInfo.isActive = false;
                    }

                    if (!buffInfo.isActive)
                    {
                        continue;
                    }

                    int ticks = 0;

                    // Frame time accumulates and is converted into whole periods: with a period of
                    // 0.5 and 1.2 s accumulated, 2 ticks apply and 0.2 s carries over.
                    bot.buffTime[i] += Time.deltaTime;
                    ticks = (int) (bot.buffTime[i] / buffInfo.period);
                    bot.buffTime[i] -= buffInfo.period * ticks;

                    int remainingTicks = buffInfo.remainingTicks;
                    // No more ticks apply than remain on the buff.
                    ticks = Mathf.Min(ticks, remainingTicks);

                    while (ticks > 0)
                    {
                        int newTicks = buffInfo.remainingTicks - 1;
                        --ticks;

                        if (buffInfo.remainingTicks == 0)
                        {
                            buffInfo.isActive = false;
                        }

                        // One pass per whole period: Bleed and Burn deal damage through HitBot
                        // with the bot as shooter, KneeStateRegen heals and may stand the bot up,
                        // FinishingAdrenaline heals up to MaxHealth.
                        if (buffInfo.buffType == BuffType.Bleed || buffInfo.buffType == BuffType.Burn)
                        {
                            // The amount passed to HitBot is capped at Health - 1: at 5 HP a Burn
                            // of 8 is passed as 4.
                            float damage = Mathf.Min(buffInfo.amount, (float) (bot.avatarController.Health - 1));
                            HitBot(bot.avatarController.id, bot.avatarController, -1, damage, false);
                        }

                        if (buffInfo.buffType == BuffType.KneeStateRegen)
                        {
                            // Each tick adds kneeStateRegenDoT. The bot rises with
                            // kneeStateMaxHealth once the last tick comes or once health reaches
                            // kneeStateMaxHealth plus the absolute deathHealth.
                            bot.avatarController.Health += Settings.Instance.kneeStateSettings.kneeStateRegenDoT;
                            int hp = Mathf.Abs(Settings.Instance.kneeStateSettings.deathHealth);
                            if (newTicks == 0 || bot.avatarController.Health >= (Settings.Instance.kneeStateSettings.kneeStateMaxHealth + hp))
                            {
                                bot.avatarController.Health = Settings.Instance.kneeStateSettings.kneeStateMaxHealth;
                                bot.avatarController.RiseFromKnees();
                            }
                        }

                        if (buffInfo.buffType == BuffType.FinishingAdrenaline)
                        {
                            bot.avatarController.Health += (int) bot.avatarController.buffs[(int) BuffType.FinishingAdrenaline].amount;
                            bot.avatarController.Health = Mathf.Min(bot.avatarController.Health, bot.avatarController.MaxHealth);
                        }

                        if (buffInfo.isActive)
                        {
                            bot.avatarController.SetBuffDuration(buffInfo.buffType, newTicks, buffInfo.period, buffInfo.amount);
                        }
                        else
                        {
                            buffInfo.isActive = false;
                        }
                    }
                }

                // Stunned bots only stop navigating; ProcessAI and ProcessBotView are skipped, so
                // they neither think nor move this frame.
                if (bot.avatarController.CurrentState == AvatarController.State.Stunned)
                {
                    if (bot.navAgent != null && bot.navEnabled)
                    {
                        bot.navEnabled = false;
                    }

                    continue;
                }

                // On every 20th frame, if no other avatar is within 15 units of the living local
                // player, the hidden bot moves to the first bush point 2 to 10 units from the
                // player, faces the player and switches to Chase. tacticTimer 99 makes DoChase
                // pick a target at once, and bush points within 30 units are removed so no later
                // ambush uses them.
                if (bot.surpriseAmbush)
                {
                    if (gameManager.AvatarManager.LocalAvatar != null && gameManager.AvatarManager.LocalAvatar.CurrentState != AvatarController.State.Dead)
                    {
                        if (Time.frameCount % 20 == 0)
                        {
                            Vector3 localPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                            bool exists = true;
                            foreach (AvatarController ac in gameManager.AvatarManager.avatars)
                            {
                                if (ac.isLocalAvatar)
                                {
                                    continue;
                                }

                                // 225 is 15 squared; the check below uses 10 and 2 units, squared
                                // as 100 and 4.
                                if ((ac.character.transform.position - localPos).sqrMagnitude < 225f)
                                {
                                    exists = false;
                                    break;
                                }
                            }

                            if (exists)
                            {
                                int cnt = botBushPoints.Count;
                                for (int i = 0; i < cnt; ++i)
                                {
                                    Vector3 p = botBushPoints[i].transform.position;
                                    Vector3 d = p - localPos;
                                    if (d.sqrMagnitude < 100f && d.sqrMagnitude > 4f)
                                    {
                                        d.Normalize();

                                        bot.avatarController.character.transform.position = p;
                                        // d points from the player to the bush point, so its
                                        // negation faces the bot toward the player.
                                        bot.look = -d;
                                        bot.avatarController.ForceSetLookDirection(bot.look);

                                        bot.navAgent.enabled = true;
                                        bot.surpriseAmbush = false;
                                        bot.strategy = BotStrategy.Chase;
                                        bot.strategyTimer = -5f;
                                        bot.tacticTimer = 99f;
                                        bot.isSeat = true;
                                        RemoveBushPointsNear(p, 30f);

                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // On the other frames the hidden bot is held at the fixed point (800,
                            // 0, 800) with navigation off.
                            bot.navEnabled = false;
                            bot.avatarController.character.transform.position = new Vector3(800f, 0f, 800f);
                        }
                    }
                }

                // While the avatar uses a consumable or rolls, the agent is off and tacticTimer 99
                // makes the strategy re-plan its path as soon as the action ends; AI and view
                // updates are skipped.
                if (bot.avatarController.CurrentState == AvatarController.State.UsingConsumable || bot.avatarController.CurrentState == AvatarController.State.Roll)
                {
                    bot.navAgent.enabled = false;
                    bot.tacticTimer = 99f;
                }
                else
                {
                    // The agent is off while the bot is hidden or parachuting; both calls below
                    // return early for those bots.
                    bot.navAgent.enabled = !bot.surpriseAmbush && bot.avatarController.CurrentState != AvatarController.State.Parachute;
                    ProcessAI(bot);
                    ProcessBotView(bot);
                }
            }
        }

        /// <summary>
        /// Requests a chest drop one unit in front of the bot that carries its primary and
        /// secondary weapon ids.
        /// </summary>
        private void CreateBotDeathItems(BotController bot)
        {
            int count = CustomizationItemsInfo.GetCount(CharacterType.SpecialForce, ItemType.PlaceOfDeath);
            int rand = Random.Range(0, count);
            rand = 0;

            gameManager.RequestChestDrop(rand, bot.avatarController.character.transform.position + bot.avatarController.character.transform.forward,
                bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon), bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon));
        }

        /// <summary>
        /// Turns the bot's intents into avatar input each frame: movement (off-mesh link traversal,
        /// direct steering or path velocity), sprint with a restart delay, melee and fire buttons,
        /// facing, and consumable use.
        /// </summary>
        internal void ProcessBotView(BotController bot)
        {
            if (bot.surpriseAmbush)
            {
                return;
            }

            // Local transform simulation follows the parachute state, so it switches off on the
            // first frame after landing.
            bot.avatarController.IsEnabledLocalTransformSimulation = bot.avatarController.CurrentState == AvatarController.State.Parachute;

            if (bot.avatarController.CurrentState == AvatarController.State.Parachute)
            {
                // While falling, the bot turns toward a new random horizontal direction each frame
                // at a slerp rate of 2 per second; tacticTimer 99 makes it plan a path as soon as
                // it lands.
                Vector2 c = Random.insideUnitCircle;
                bot.look = new Vector3(c.x, 0f, c.y).normalized;
                bot.avatarController.WishDirection = Vector3.Slerp(bot.avatarController.WishDirection, bot.look, (2f * Time.deltaTime));
                bot.tacticTimer = 99f;

                return;
            }

            if (bot.avatarController.CurrentState == AvatarController.State.Finishing || bot.avatarController.CurrentState == AvatarController.State.Parachute)
            {
                bot.tacticTimer = 99f;

                return;
            }

            if (bot.navAgent != null && bot.navAgent.isActiveAndEnabled)
            {
                // Off-mesh links are crossed by hand, since InitBot turns automatic traversal off:
                // the agent moves straight toward the link end at 1.8 times its speed, and the
                // link completes within about 0.14 units (0.02 squared).
                if (bot.navAgent.isOnOffMeshLink)
                {
                    bot.navAgent.isStopped = false;
                    OffMeshLinkData endPosBaseOffset = bot.navAgent.currentOffMeshLinkData;
                    Vector3 movePos = endPosBaseOffset.endPos + Vector3.up * bot.navAgent.baseOffset;
                    bot.navAgent.transform.position =
                        Vector3.MoveTowards(bot.navAgent.transform.position, movePos, bot.navAgent.speed * 1.8f * Time.deltaTime);
                    if ((bot.navAgent.transform.position - movePos).sqrMagnitude < 0.02f)
                    {
                        bot.navAgent.CompleteOffMeshLink();
                    }

                    bot.avatarController.Velocity = (movePos - bot.navAgent.transform.position).normalized * bot.navAgent.speed;
                }
                else if (!bot.navEnabled)
                {
                    // Without a path, velocity eases toward offsetVector × speed by at most 4
                    // units/s per second, so going from rest to 4 units/s takes 1 s;
                    // NavMeshAgent.Move keeps the motion on the mesh.
                    Vector3 offsetVector = bot.offsetVector * bot.speed;

                    Vector3 difference = Vector3.MoveTowards(bot.velocity, offsetVector, 4f * Time.deltaTime);

                    if (bot.avatarController.CurrentState == AvatarController.State.UsingConsumable)
                    {
                        difference = Vector3.zero;
                    }

                    bot.navAgent.Move(difference * Time.deltaTime);
                    bot.avatarController.Velocity = difference;
                    bot.velocity = difference;
                }
                else
                {
                    if (bot.avatarController.CurrentState != AvatarController.State.UsingConsumable)
                    {
                        // isStopped and ResetPath are only valid on the NavMesh; a stopped agent
                        // restarts with its old path cleared.
                        if (bot.navAgent.isOnNavMesh || bot.navAgent.isOnOffMeshLink)
                        {
                            if (bot.navAgent.isStopped)
                            {
                                bot.navAgent.ResetPath();
                                bot.navAgent.isStopped = false;
                            }
                        }

                        bot.avatarController.Velocity = bot.navAgent.velocity;
                    }
                    else
                    {
                        bot.navAgent.isStopped = true;
                        bot.avatarController.Velocity = Vector3.zero;
                    }
                }

                bot.navAgent.speed = bot.speed;

                // Buttons are rebuilt from None every frame, so a button stays pressed only while
                // its condition keeps holding.
                bot.avatarController.Buttons = Buttons.None;
                if (bot.isSeat)
                {
                    bot.avatarController.Buttons |= Buttons.Seat;
                }

                bot.sprintTimer -= Time.deltaTime;
                // Sprint needs the intent, no pending stamina restore, and stamina above 0.75, or
                // a sprint already running. Starting a new one also waits for sprintTimer, which
                // is set to 2 s when a sprint is stopped, so there are at least 2 s between
                // sprints.
                bool sprint = bot.wantSprint && !bot.avatarController.requiredStaminaRestore && (bot.avatarController.stamina > .75f || bot.avatarController.IsSprint);
                if (sprint && !bot.avatarController.IsSprint)
                {
                    sprint &= bot.sprintTimer <= 0f;
                }
                else if (!sprint && bot.avatarController.IsSprint)
                {
                    bot.sprintTimer = 2f;
                }

                bot.avatarController.SetSprintForRemoteAvatar(sprint);

                bot.avatarController.CanFinishEnemy = null;

                // Within 3 units the bot presses melee, and may finish a kneeling target; farther
                // away it presses Fire only when DoChase set fire.
                AvatarController enemy = gameManager.AvatarManager.GetAvatar(bot.targetId);
                if (enemy != null && enemy.character != null)
                {
                    if ((enemy.character.transform.localPosition - bot.avatarController.character.transform.localPosition).magnitude < 3f)
                    {
                        if (enemy.CurrentState == AvatarController.State.Knee)
                        {
                            bot.avatarController.CanFinishEnemy = enemy;
                        }

                        bot.avatarController.Buttons |= Buttons.Melee;
                    }
                    else if (bot.fire)
                    {
                        bot.avatarController.Buttons |= Buttons.Fire;
                    }
                }

                // The turn rate is drawn again each frame between 2 and 6 per second, so how fast
                // the bot aims varies.
                bot.avatarController.WishDirection = Vector3.Slerp(
                        bot.avatarController.WishDirection,
                        bot.look,
                        Random.Range(2f, 6f) * Time.deltaTime).normalized;

                bot.consumableTimer -= Time.deltaTime;

                if (bot.avatarController.CurrentState == AvatarController.State.Knee)
                {
                    bot.consumableTimer = 2f;
                }

                // A queued consumable is used once the timer is out, the bot is not already
                // consuming, has more than 20 HP, holds the item, and the item's cooldown since
                // its itemUseTime entry has passed.
                if (bot.consumableTimer <= 0f && bot.consumable != -1 &&
                    bot.avatarController.CurrentState != AvatarController.State.UsingConsumable && bot.avatarController.Health > 20 &&
                    bot.avatarController.HasItem(bot.consumable))
                {
                    bot.avatarController.chosenConsumable = bot.consumable;
                    ConsumableItemData consumableData =
                        (ConsumableItemData) Settings.Instance.itemSettings.Items[bot.avatarController.chosenConsumable].data;
                    if (!bot.itemUseTime.ContainsKey(bot.consumable) || (bot.itemUseTime[bot.consumable] + consumableData.Cooldown < Time.time))
                    {
                        if (consumableData.Projectile)
                        {
                            // Projectiles aim at the target with up to 4 units of random
                            // horizontal spread; without a target they go along the facing, with
                            // the distance clamped below.
                            Vector3 point = bot.avatarController.WishDirection * 100f;
                            if (enemy != null)
                            {
                                Vector2 dither = Random.insideUnitCircle * 4f;
                                point = enemy.character.transform.localPosition + new Vector3(dither.x, 0f, dither.y) -
                                        bot.avatarController.character.transform.localPosition;

                                // In easy mode, throws at the local player while more than 10
                                // players are alive get extra spread of up to 15 units, with x
                                // kept out of (-5, 0] and y kept out of (0, 5): a draw of (-2, 3)
                                // becomes (-5, 5).
                                if (gameManager.IsEasyMode && !consumableData.Roll && !consumableData.Dash && enemy.isLocalAvatar &&
                                    gameManager.alivePlayersCount > 10)
                                {
                                    dither = Random.insideUnitCircle * 15f;
                                    if (dither.x > -5f && dither.x <= 0f)
                                    {
                                        dither.x = -5f;
                                    }

                                    if (dither.y < 5f && dither.y > 0f)
                                    {
                                        dither.y = 5f;
                                    }

                                    point += new Vector3(dither.x, 0f, dither.y);
                                }
                            }

                            float dist = point.magnitude;
                            // A target 30 units away with a ReachDistance of 12 is thrown 12
                            // units; one 0.5 units away is thrown 1 unit.
                            dist = Mathf.Clamp(dist, 1f, consumableData.ReachDistance);

                            point.Normalize();
                            BulletTrajectory bulletTrajectory = new BulletTrajectory
                            {
                                    direction = point,
                                    distance = dist,
                                    startPosition = bot.avatarController.character.center.position
                            };

                            // Rolls and dashes start at the feet and cover ReachDistance,
                            // shortened to where a 0.5-radius sphere cast at 0.9 height hits
                            // Default geometry; a and b are zeroed so the path has no arc.
                            if (consumableData.Roll || consumableData.Dash)
                            {
                                bulletTrajectory.startPosition = bot.avatarController.character.transform.position;
                                bulletTrajectory.direction = point;
                                dist = consumableData.ReachDistance;

                                RaycastHit hit;

                                if (Physics.SphereCast(
                                        bulletTrajectory.startPosition + new Vector3(0f, 0.9f, 0f),
                                        0.5f,
                                        point,
                                        out hit,
                                        consumableData.ReachDistance,
                                        (1 << LayerMask.NameToLayer("Default"))))
                                {
                                    dist = hit.distance;
                                }

                                bulletTrajectory.distance = dist;

                                bulletTrajectory.a = 0.0f;
                                bulletTrajectory.b = 0.0f;
                            }
                            else if (consumableData.target == ConsumableTarget.Point)
                            {
                                // Point-target items fly on an arc that is cut short where it
                                // first meets geometry.
                                bulletTrajectory = CalculatePorabolicTrajectory(bot.avatarController.character.transform.localPosition, point, dist);
                            }
                            else
                            {
                                // Other projectiles start one unit ahead of the bot's center along
                                // the normalized direction.
                                bulletTrajectory.startPosition += bulletTrajectory.direction;
                            }

                            gameManager.grenadeManager.Launch(bulletTrajectory, bot.avatarController.chosenConsumable, bot.avatarController.id, true);
                            bot.avatarController.CancelReloadWeapon();
                            bot.avatarController.CurWeaponType = AvatarController.WeaponType.Consumable;

                            // Rolls and dashes are consumed at once; other projectiles go through
                            // UseChosenConsumable.
                            if (consumableData.Roll || consumableData.Dash)
                            {
                                gameManager.consumablesManger.Consume(bot.avatarController);
                            }
                            else
                            {
                                gameManager.consumablesManger.UseChosenConsumable(bot.avatarController);
                            }
                        }
                        else
                        {
                            // Non-projectile items: healing on self is consumed at once, point
                            // items are placed one unit ahead along the facing, and direction
                            // items just use the chosen consumable.
                            switch (consumableData.target)
                            {
                                case ConsumableTarget.Self:
                                    if (consumableData.effect == ConsumableEffect.Healing)
                                    {
                                        gameManager.consumablesManger.Consume(bot.avatarController);
                                    }
                                    else
                                    {
                                        gameManager.consumablesManger.UseChosenConsumable(bot.avatarController);
                                    }

                                    break;

                                case ConsumableTarget.Point:
                                    gameManager.consumablesManger.SetConsumable(
                                            bot.avatarController,
                                            bot.avatarController.character.transform.localPosition + bot.avatarController.WishDirection);
                                    gameManager.consumablesManger.UseChosenConsumable(bot.avatarController);

                                    break;

                                case ConsumableTarget.Direction:
                                    gameManager.consumablesManger.UseChosenConsumable(bot.avatarController);
                                    break;

                            }
                        }

                        // Rolls set the next use 1 to 4 s plus cooldown away and keep their count.
                        // Other items set a random offset of -3 to 15 s and lose one from
                        // inventory: with -3 and a cooldown of 10, the next use is possible after
                        // 7 s.
                        if (consumableData.Roll)
                        {
                            bot.itemUseTime[bot.consumable] = Time.time + Random.Range(1f, 4f);
                        }
                        else
                        {
                            bot.itemUseTime[bot.consumable] = Time.time + Random.Range(-3f, 15f);
                            bot.avatarController.Inventory[bot.consumable]--;
                        }

                        // Whichever branch ran, the queue is cleared and the timer restarts at 2
                        // s.
                        bot.consumableTimer = 2f;
                        bot.consumable = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an arc y = a·d² + b·d over horizontal distance d, starting 1.7 units above
        /// startPosition. The landing height h comes from a downward ray at the aimed point. c1,
        /// the apex height over the start, is at least 0.3 × distance, and b and a make the arc
        /// peak at c1 and pass through h at the full distance. Flat ground at distance 10 gives c1
        /// = 3, b = 1.2, a = -0.12, peaking at 3 units halfway.
        /// </summary>
        internal static BulletTrajectory CalculatePorabolicTrajectory(Vector3 startPosition, Vector3 direction, float distance)
        {
            Vector3 point = startPosition + direction * distance;
            Ray ray = new Ray(point + Vector3.up * Settings.Instance.grenadeSettings.maxHeight,
                    Vector3.down);
            float rayMaxDistance = Settings.Instance.grenadeSettings.maxHeight * 2f;

            // With no hit within twice maxHeight, the landing point is maxHeight below the aimed
            // point.
            if (Physics.Raycast(ray, out RaycastHit hitInfo, rayMaxDistance, trajectoryLayerMask))
            {
                point = hitInfo.point;
            }
            else
            {
                point = ray.origin + ray.direction * rayMaxDistance;
            }

            BulletTrajectory result = new BulletTrajectory();
            result.startPosition = startPosition;
            result.startPosition = startPosition + Vector3.up * 1.7f;

            float h = point.y - result.startPosition.y;
            result.distance = distance;
            float c1 = Mathf.Max(0f, h) + 0.3f * result.distance;
            result.b = ((2 * c1 * (1 + Mathf.Sqrt(1-h/c1)))/result.distance);
            result.a = (-0.25f * result.b * result.b / c1);

            // The arc is checked in 9 linecast segments of distance / 9 each.
            int precision = 10;

            float precisionDistance = result.distance / (precision - 1);
            Vector3 prevPoint = result.startPosition;
            float dist = 0.0f;
            result.direction = direction;
            for (int i = 1; i < precision; ++i)
            {
                dist += precisionDistance;
                Vector3 fPoint = result.startPosition;
                fPoint = result.startPosition + result.direction * dist;

                fPoint.y += ((result.a * dist + result.b) * dist);
                // On a hit, distance becomes the horizontal distance from the start to the hit
                // point, so the launch lands where the arc first meets geometry.
                if (Physics.Linecast(prevPoint, fPoint, out hitInfo, trajectoryLayerMask))
                {
                    Vector3 p = hitInfo.point - result.startPosition;
                    p.y = 0.0f;
                    result.distance = p.magnitude;

                    break;
                }

                prevPoint = fPoint;
            }

            return result;
        }

        /// <summary>
        /// Applies flat damage and an optional buff to each living local bot within radius of
        /// center by 3D distance, except the shooter and bots in a finishing move. Armor does not
        /// reduce this damage, unlike in HitBot, and bots in Roll or Dash are still hit. A bot
        /// going from positive to non-positive health is reported to KillBot.
        /// </summary>
        internal void ExplodeBots(int shooterId, Vector3 center, float radius, int weaponId, int damage, BuffType buffType, float buffAmount,
                                  float buffPeriod, int buffTicks, float buffMaxAmount)
        {
            foreach (BotController bot in bots)
            {
                if (bot.avatarController.Health <= 0 || bot.avatarController.CurrentState == AvatarController.State.Dead ||
                    bot.avatarController.CurrentState == AvatarController.State.Finishing)
                {
                    continue;
                }

                if (bot.avatarController.id == shooterId)
                {
                    continue;
                }

                if (Vector3.Distance(bot.avatarController.character.transform.position, center) <= radius)
                {
                    int oldHP = bot.avatarController.Health;
                    bot.avatarController.Health -= damage;
                    if (buffType != BuffType.None)
                    {
                        bot.avatarController.AddBuff(buffType, buffTicks, buffPeriod, buffAmount, buffMaxAmount);
                    }

                    AvatarController avatarController = bot.avatarController;
                    if (oldHP > 0 && avatarController.Health <= 0)
                    {
                        KillBot(shooterId, avatarController.id, weaponId, damage);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first match by avatar id, checking local bots before remote ones; unknown
        /// ids are ignored.
        /// </summary>
        internal void RemoveBot(int id)
        {
            for (int i = bots.Count - 1; i >= 0; --i)
            {
                if (bots[i].avatarController.id == id)
                {
                    bots.RemoveAt(i);
                    return;
                }
            }

            for (int i = remoteBots.Count - 1; i >= 0; --i)
            {
                if (remoteBots[i].avatarController.id == id)
                {
                    remoteBots.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Marks the late phase; set in Update's spawn loop.
        /// </summary>
        bool botPartyStarted = false;

        /// <summary>
        /// 75% of the time returns the first default skin listed for the character type. Otherwise,
        /// or if no default matches, it picks uniformly among that type's non-default skins.
        /// </summary>
        private SkinItemData GetRandomSkin(CharacterType charType)
        {
            if (Random.value < 0.75f)
            {
                foreach (var item in Settings.Instance.charCustomizationItems.items)
                {
                    if (item.type == ItemType.Skin && item.isDefault && item.characterTypes.Contains(charType))
                    {
                        return item as SkinItemData;
                    }
                }
            }


            List<Lobby.CharCustomization.ItemData> res = new List<Lobby.CharCustomization.ItemData>(8);
            
            foreach (var item in Settings.Instance.charCustomizationItems.items)
            {
                if (item.type == ItemType.Skin && !item.isDefault)
                {
                    bool f = item.characterTypes.Contains(charType);

                    if (f)
                    {
                        res.Add(item);
                    }
                }                 
            }

            return res[Random.Range(0, res.Count)] as SkinItemData;            
        }

        /// <summary>
        /// Creates one local bot. It picks a spawn point, character type, id, skin and knife, tunes
        /// the NavMeshAgent, gives weapons and consumables by game time, may place mines, and then
        /// either hides the bot as an ambusher, drops it by parachute or rolls its health. It reads
        /// the local avatar's id, so a local avatar must exist.
        /// </summary>
        private BotController InitBot(bool aroundCircle = false)
        {
            float gameTime = gameManager.GameTime;

            Vector3 position = GetSpawnPoint(aroundCircle);

            Array charTypes = Enum.GetValues(typeof(CharacterType));
            // Integer Random.Range excludes its max, and the max here is Length - 1, so the pick
            // is among every CharacterType value except the last declared one.
            CharacterType characterType = (CharacterType) charTypes.GetValue(Random.Range(0, charTypes.Length - 1));

            // With local avatar id 1, the first bot gets 250, the second 251, and so on.
            AvatarController avatarController = gameManager.AvatarManager.AddAvatar(
                BotAvatarIdOffset + 50 * gameManager.AvatarManager.LocalAvatar.id + (botInstanceId++),
                gameManager.AvatarManager.LocalAvatar.id,
                characterType,
                null,
                null,
                null);

            SkinItemData skinItemData = GetRandomSkin(characterType);
            string curSkin = skinItemData.name;
            avatarController.SetSkin(curSkin);
            avatarController.SetMeleeWeapon(gameManager.ItemManager.knifeItemId);

            avatarController.IsBot = true;
            avatarController.character.transform.position = position;
            avatarController.OnSpawn();

            // This value is overwritten by the parachute or health roll below, and the same check
            // at the end applies it again.
            if (gameManager.IsEasyMode && botInstanceId < 4)
            {
                avatarController.Health = (int) (avatarController.MaxHealth * 0.5f);
            }

            NavMeshAgent navMeshAgent = avatarController.character.GetComponent<NavMeshAgent>();
            navMeshAgent.speed = avatarController.GetModifiedVelocityAttribute();
            navMeshAgent.enabled = true;
            // High acceleration makes speed changes almost instant: reaching a speed of 5 takes
            // about 0.05 s.
            navMeshAgent.acceleration = 105f;
            navMeshAgent.angularSpeed = 10f;
            BotController botController = new BotController
            {
                    avatarController = avatarController,
                    navAgent = navMeshAgent,
                    name = PopBotName(avatarController.id),
                    look = avatarController.character.transform.forward,
            };
            bots.Add(botController);

            int knife = gameManager.ItemManager.knifeItemId;
            avatarController.Inventory[knife] = 1;
            avatarController.Equipment.EquipItem(knife, EquipmentSlotType.None);

            botSpawnedCount++;

            botController.bravery = Random.value;

            botController.navAgent.enabled = true;
            botController.navAgent.isStopped = false;
            // Off-mesh links are crossed by ProcessBotView instead of by the agent.
            botController.navAgent.autoTraverseOffMeshLink = false;

            // The pools depend on game time; entries of -1 mean no weapon, so repeats and -1s set
            // the odds, e.g. between 30 and 60 s the primary is an assault rifle one time in four.
            // Armor is rolled only after 120 s: 0 to 149, or 80 to 149 after 170 s.
            List<int> primaryWeaponPool = new List<int>(8);
            List<int> secondaryWeaponPool = new List<int>(8);

            bool isParachute = false;

            if (gameTime > 170f)
            {
                primaryWeaponPool.Add(gameManager.ItemManager.assaultRifleRareItemId);
                primaryWeaponPool.Add(gameManager.ItemManager.crossbowRareItemId);
                primaryWeaponPool.Add(gameManager.ItemManager.sniperEpicItemId);
                primaryWeaponPool.Add(gameManager.ItemManager.sniperRareItemId);
                primaryWeaponPool.Add(-1);
                secondaryWeaponPool.Add(gameManager.ItemManager.minigunEpicItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.minigunRareItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.minigunRareItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.shotgunRareItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.shotgunUncommonItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.uziRareItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.uziUncommonItemId);
                botController.avatarController.Armor = Random.Range(80, 150);
            }
            else if (gameTime > 120f)
            {
                primaryWeaponPool.Add(gameManager.ItemManager.assaultRifleUncommonItemId);
                primaryWeaponPool.Add(gameManager.ItemManager.crossbowUncommonItemId);
                primaryWeaponPool.Add(gameManager.ItemManager.crossbowItemId);
                primaryWeaponPool.Add(-1);
                primaryWeaponPool.Add(gameManager.ItemManager.assaultRifleItemId);
                primaryWeaponPool.Add(-1);
                secondaryWeaponPool.Add(gameManager.ItemManager.shotgunItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.shotgunUncommonItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.uziRareItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.uziUncommonItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.pistolUncommonItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.rpgItemId);
                secondaryWeaponPool.Add(-1);
                botController.avatarController.Armor = Random.Range(0, 150);
            }
            else if (gameTime > 60f)
            {
                primaryWeaponPool.Add(gameManager.ItemManager.assaultRifleItemId);
                primaryWeaponPool.Add(gameManager.ItemManager.assaultRifleUncommonItemId);
                primaryWeaponPool.Add(gameManager.ItemManager.crossbowItemId);
                primaryWeaponPool.Add(gameManager.ItemManager.rpgItemId);
                primaryWeaponPool.Add(-1);
                primaryWeaponPool.Add(-1);
                secondaryWeaponPool.Add(gameManager.ItemManager.shotgunItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.shotgunUncommonItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.uziItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.uziUncommonItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.pistolUncommonItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.pistolItemId);
                secondaryWeaponPool.Add(-1);
            }
            else if (gameTime > 30f)
            {
                primaryWeaponPool.Add(gameManager.ItemManager.assaultRifleItemId);
                primaryWeaponPool.Add(-1);
                primaryWeaponPool.Add(-1);
                primaryWeaponPool.Add(-1);
                secondaryWeaponPool.Add(gameManager.ItemManager.shotgunItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.uziItemId);
                secondaryWeaponPool.Add(gameManager.ItemManager.pistolItemId);
                secondaryWeaponPool.Add(-1);
            }
            else
            {
                primaryWeaponPool.Add(-1);
                secondaryWeaponPool.Add(-1);

                // In the first 30 s, half of the unarmed bots arrive by parachute.
                if (Random.value < 0.5f)
                {
                    isParachute = true;
                }
            }

            // The grenade, turret and shield cooldowns count from a random point 5 s back to 40 s
            // ahead, so each bot's first use of them differs.
            botController.itemUseTime[gameManager.ItemManager.GrenadeItemId] = Time.time + Random.Range(-5f, 40f);
            botController.itemUseTime[gameManager.ItemManager.TurretItemId] = Time.time + Random.Range(-5f, 40f);
            botController.itemUseTime[gameManager.ItemManager.ShieldItemId] = Time.time + Random.Range(-5f, 40f);

            // Random.Range(-1, n) + 1 gives 0 to n with n = floor(gameTime / 40): at 130 s n is 3,
            // so 0 to 3 grenades.
            int grenadesCount = Random.Range(-1, (int) (gameTime / 40f)) + 1;

            if (grenadesCount > 0)
            {
                botController.avatarController.Inventory[gameManager.ItemManager.GrenadeItemId] = grenadesCount;
            }

            botController.avatarController.Inventory[gameManager.ItemManager.RollItemId] = 5;

            // Each consumable of the skin that ItemManager knows gets 0 to 3 uses:
            // Random.Range(-2, 4) yields -2 to 3, and negatives clamp to 0, so half of the draws
            // give none.
            foreach (ConsumableItemData consumableItem in skinItemData.skills)
            {
                if (gameManager.ItemManager.consumableItemsMap.ContainsKey(consumableItem.name))
                {
                    botController.avatarController.Inventory[gameManager.ItemManager.consumableItemsMap[consumableItem.name]] =
                            Mathf.Max(0, Random.Range(-2, 4));
                }
            }

            // Range(-2, 2) gives one medkit a quarter of the time; Range(-3, 2) gives one molotov
            // a fifth of the time.
            botController.avatarController.Inventory[gameManager.ItemManager.MedkitItemId] = Mathf.Max(0, Random.Range(-2, 2));
            botController.avatarController.Inventory[gameManager.ItemManager.MolotovItemId] = Mathf.Max(0, Random.Range(-3, 2));
            // After 40 s, mines need a positive draw from -1 to n - 1 with n = floor(gameTime /
            // 20): at 100 s n is 5, so 4 draws in 6 succeed. The mine count is a separate draw
            // from the same range.
            if (gameTime > 40f)
            {
                if (Random.Range(-1, (int) (gameTime / 20f)) > 0)
                {
                    botController.avatarController.Inventory[gameManager.ItemManager.MineItemId] = Random.Range(-1, (int) (gameTime / 20f));

                    // A mine goes at the spawn point 65% of the time, and every time in the late
                    // phase.
                    if (botPartyStarted || Random.value < 0.65f)
                    {
                        gameManager.mineManager.SetMine(position, gameManager.ItemManager.MineItemId, botController.avatarController.id);
                    }
                }

                // In the late phase, 75% of spawns also mine a random spawn point near the circle,
                // and 35% of those mine a second one.
                if (botPartyStarted && Random.value < 0.75f)
                {
                    gameManager.mineManager.SetMine(GetSpawnPoint(true), gameManager.ItemManager.MineItemId, botController.avatarController.id);
                    if (Random.value < 0.35f)
                    {
                        gameManager.mineManager.SetMine(GetSpawnPoint(true), gameManager.ItemManager.MineItemId, botController.avatarController.id);
                    }
                }
            }

            // The ammo stock is keyed by the weapon's baseItem. A primary gets 2 + floor(gameTime
            // / 50) and a secondary 1 + Range(0, floor(gameTime / 50)): at 120 s that is 4, and 1
            // or 2.
            int primary = primaryWeaponPool[Random.Range(0, primaryWeaponPool.Count)];
            int secondary = secondaryWeaponPool[Random.Range(0, secondaryWeaponPool.Count)];

            if (primary >= 0)
            {
                var ammo = Settings.Instance.itemSettings.Items[primary].baseItem;

                avatarController.Inventory[ammo] = 2 + (int) (gameTime / 50f);
                avatarController.Equipment.EquipItem(primary, EquipmentSlotType.None);
            }

            if (secondary >= 0)
            {
                var ammo = Settings.Instance.itemSettings.Items[secondary].baseItem;

                avatarController.Inventory[ammo] = 1 + Random.Range(0, (int) (gameTime / 50f));

                // The secondary goes into the secondary slot only when there is a primary;
                // otherwise it is equipped with EquipmentSlotType.None, like a primary.
                if (primary >= 0)
                {
                    avatarController.Equipment.EquipItem(secondary, EquipmentSlotType.SecondaryWeapon);
                }
                else
                {
                    avatarController.Equipment.EquipItem(secondary, EquipmentSlotType.None);
                }
            }

            // Before the late phase, 20% of armed bots start hidden as surprise ambushers: parked
            // at (800, 0, 800) with navigation off and their medkits removed.
            if (!botPartyStarted)
            {
                if (primary >= 0 || secondary >= 0)
                {
                    if (Random.value < 0.2f)
                    {
                        botController.navEnabled = false;
                        botController.offsetVector = Vector3.zero;
                        botController.navAgent.isStopped = true;
                        botController.surpriseAmbush = true;

                        botController.navAgent.enabled = false;
                        botController.avatarController.character.transform.position = new Vector3(800f, 0f, 800f);
                        botController.avatarController.Inventory.Remove(gameManager.ItemManager.MedkitItemId);
                    }
                }
            }

            // Attributes are recalculated after all equipping so that speed, range and max health
            // reflect the gear before health is set below.
            avatarController.CalculateAttributes();
            avatarController.ResetWeapon(false);

            // Parachuting bots start at full health 10 units above the spawn point; tacticTimer 99
            // makes them plan a path on landing.
            if (isParachute)
            {
                botController.avatarController.Health = botController.avatarController.MaxHealth;

                botController.navEnabled = false;
                botController.navAgent.enabled = false;
                botController.tacticTimer = 99f;
                botController.avatarController.character.transform.position = position + Vector3.up * 10f;
                botController.avatarController.Parachute();
            }
            else
            {
                // Health is MaxHealth × (1 - a random share up to gameTime / 240), clamped to 0.2
                // to 1: at 120 s this gives 50 to 100%, and the 20% floor can only be reached from
                // 192 s on.
                float percent = Mathf.Clamp(1f - Random.Range(0f, gameTime / 240f), 0.2f, 1f);
                botController.avatarController.Health = ((int) (avatarController.MaxHealth * percent));
            }

            if (gameManager.IsEasyMode && botInstanceId < 4)
            {
                botController.avatarController.Health = (int) (avatarController.MaxHealth * 0.5f);
            }

            return botController;
        }

        /// <summary>
        /// Reused by GetSpawnPoint to avoid allocating a new list on each spawn.
        /// </summary>
        private List<Vector3> spawnPointsBuffer = new List<Vector3>(128);

        /// <summary>
        /// Collects the waypoints that fit the spawn rule for the current mode and returns a random
        /// one. When none fit, it returns the current zone center, or the origin before the zone
        /// starts.
        /// </summary>
        private Vector3 GetSpawnPoint(bool aroundCircle)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0f);

            Vector3 center = new Vector3();
            float radius = float.MaxValue;


            if (zoneInfo.state != ZoneState.WaitPlayers)
            {
                Vector2 c = zoneInfo.curZone.center;

                center = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);

                radius = zoneInfo.curZone.radius;
            }

            int size = botWayPoints.childCount;
            Vector3 localAvatarPos = center;

            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                localAvatarPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            }

            spawnPointsBuffer.Clear();

            float gameTime = gameManager.GameTime;

            for (int i = 0; i < size; i++)
            {
                Vector3 pos = botWayPoints.GetChild(i).position;
                Vector3 difference = pos - localAvatarPos;
                float distanceToPlayer = difference.sqrMagnitude;
                float distanceFromCenter = (pos - center).magnitude;

                // Around the circle: more than 8 units from the player, inside 80% of the current
                // zone radius and outside 15% of the next zone radius. A point within 30 units
                // must also be hidden from the player's eye line, and no non-local avatar may be
                // within 35 units.
                if (aroundCircle)
                {
                    if (distanceToPlayer > 8f * 8f && distanceFromCenter < radius * 0.8f && distanceFromCenter > zoneInfo.nextZone.radius * 0.15f)
                    {
                        bool validated = true;

                        if (!(distanceToPlayer < 30f * 30f) || Physics.Linecast
                                (localAvatarPos + new Vector3(0f, gameManager.AvatarManager.LocalAvatar.EyeHeight, 0f),
                                 pos + new Vector3(0f, gameManager.AvatarManager.LocalAvatar.EyeHeight, 0f),
                                 (1 << LayerMask.NameToLayer("Default"))))
                        {
                            foreach (AvatarController ac in gameManager.AvatarManager.avatars)
                            {
                                if (ac.isLocalAvatar)
                                {
                                    continue;
                                }

                                Vector3 mypos = pos - ac.character.transform.position;

                                if (mypos.magnitude < 35f)
                                {
                                    validated = false;
                                    break;
                                }
                            }

                            if (validated)
                            {
                                spawnPointsBuffer.Add(pos);
                            }
                        }
                    }
                }
                else if (gameTime < 25f)
                {
                    if (distanceToPlayer > 64f && distanceToPlayer < 625f &&
                        !Physics.Linecast(
                            pos + new Vector3(0f, 10f, 0f), pos + new Vector3(0f, 0.2f, 0f), (1 << LayerMask.NameToLayer("Default"))))
                    {
                        spawnPointsBuffer.Add(pos);
                    }
                }
                else
                {
                    // Otherwise: 8 to 60 units from the player (64 and 3600 squared) and inside
                    // the current zone.
                    if (distanceToPlayer > 64f && distanceToPlayer < 3600f && distanceFromCenter < radius)
                    {
                        // Within 30 m a point is only used if line of sight to the player is
                        // blocked.
                        if (!(distanceToPlayer < 30f * 30f) || Physics.Linecast(localAvatarPos + new Vector3(0f, 1f, 0f),
                                                                          pos + new Vector3(0f, 1f, 0f),
                                                                          (1 << LayerMask.NameToLayer("Default"))))
                        {
                            spawnPointsBuffer.Add(pos);
                        }
                    }
                }
            }

            if (spawnPointsBuffer.Count > 0)
            {
                return spawnPointsBuffer[Random.Range(0, spawnPointsBuffer.Count)];
            }

            return center;
        }

        /// <summary>
        /// Registers a bot owned by another peer under the given id. It gets a random skin and a
        /// knife but no weapons, consumables or health roll here, and goes into remoteBots, so
        /// Update only handles its escape and timeout.
        /// </summary>
        internal AvatarController InitRemoteBot(int botId, int peerId, CharacterType characterType)
        {
            AvatarController avatarController = gameManager.AvatarManager.AddAvatar(botId, peerId, characterType, null, null, null);
            string curSkin = GetRandomSkin(characterType).name;
            avatarController.SetSkin(curSkin);
            avatarController.SetMeleeWeapon(gameManager.ItemManager.knifeItemId);
            avatarController.IsBot = true;
            avatarController.isRemoteBot = true;
            avatarController.OnSpawn();

            NavMeshAgent navMeshAgent = avatarController.character.gameObject.GetComponent<NavMeshAgent>();
            navMeshAgent.speed = avatarController.GetModifiedVelocityAttribute();
            navMeshAgent.enabled = true;
            navMeshAgent.acceleration = 105f;
            navMeshAgent.angularSpeed = 10f;
            BotController botController = new BotController
            {
                    avatarController = avatarController,
                    navAgent = navMeshAgent,
                    name = PopBotName(botId),
                    look = avatarController.character.transform.forward
            };
            remoteBots.Add(botController);

            return avatarController;
        }

        /// <summary>
        /// Damage entry for bots owned by this client; others are ignored, as are dead, rolling or
        /// dashing bots. It records the hit time, then either subtracts raw damage or runs the buff
        /// and armor predictions, which also update the bot's armor. Weapon and modifier buffs are
        /// added only if the bot survives, and a hit that takes health from positive to zero or
        /// below is reported to KillBot.
        /// </summary>
        internal void HitBot(int shooterId, AvatarController botAvatar, int weaponId, float damage, bool buffApplied, bool ignoreModifiers = false)
        {
            if (botAvatar.peerId != gameManager.AvatarManager.LocalAvatarId)
            {
                return;
            }

            if (botAvatar.CurrentState == AvatarController.State.Dead || botAvatar.CurrentState == AvatarController.State.Roll ||
                botAvatar.CurrentState == AvatarController.State.Dash)
            {
                return;
            }

            foreach (BotController bot in bots)
            {
                if (bot.avatarController == botAvatar)
                {
                    bot.lastDamageFrom[shooterId] = Time.time;
                    break;
                }
            }

            AvatarController shooter = gameManager.AvatarManager.GetAvatar(shooterId);

            int oldHP = botAvatar.Health;

            if (ignoreModifiers)
            {
                botAvatar.Health -= (int) damage;
            }
            else
            {
                if (shooter != null)
                {
                    // The shooter's damage buffs are applied only when the shooter avatar is
                    // known.
                    damage = gameManager.PredictDamageWithBuffs(weaponId, (int) damage, shooter, botAvatar);
                }

                // An active FinishingAdrenaline amount is passed into the armor calculation, 0
                // otherwise.
                float BUFF_ADREN = (botAvatar.buffs[(int) BuffType.FinishingAdrenaline].isActive) ? botAvatar.buffs[(int) BuffType.FinishingAdrenaline].amount : 0f;

                int resultingArmor;
                damage = gameManager.PredictDamageWithArmor(weaponId, (int) damage, botAvatar.Armor, BUFF_ADREN, out resultingArmor);

                botAvatar.Health -= (int) damage;
                botAvatar.Armor = resultingArmor;

                if (botAvatar.Health > 0)
                {
                    if (buffApplied)
                    {
                        // buffApplied adds the weapon's own buff from item settings; the shooter's
                        // modifier buff below is added independently.
                        Items.ItemData itemData = Settings.Instance.itemSettings.Items[weaponId].data;
                        botAvatar.AddBuff(itemData.buff, itemData.buffTicks, itemData.buffPeriod, itemData.buffAmount, itemData.buffMaxAmount);
                    }

                    if (shooter != null && shooter.Modifiers.TryGetValue(weaponId, out ItemModifier itemModifier) && (itemModifier.buff != BuffType.None))
                    {
                        botAvatar.AddBuff(itemModifier.buff, itemModifier.buffTicks, itemModifier.buffPeriod, itemModifier.buffAmount, itemModifier.buffMaxAmount);
                    }
                }
            }

            // DamageCausedToEnemy is raised only when the local player's avatar is the shooter.
            bool localShooter = botAvatar != null && shooter != null && !botAvatar.isRemoteBot && !shooter.IsBot;

            if (localShooter)
            {
                if (shooter.isLocalAvatar)
                {
                    gameManager.gameEventManager.DamageCausedToEnemy(weaponId, damage);
                }
            }

            if (oldHP > 0 && botAvatar.Health <= 0)
            {
                KillBot(shooterId, botAvatar.id, weaponId, (int) damage);
            }
        }

        /// <summary>
        /// Expected number of avatars the player has met by now, as a step function of game time: 0
        /// under 30 s, then 1, 2, 3, 4 and 5 from 30, 50, 80, 100 and 140 s, and 6 from 180 s.
        /// </summary>
        private int GetDetectedAvatarsCount()
        {
            float gameTime = gameManager.GameTime;

            if (gameTime < 30f)
            {
                return 0;
            }
            else if (gameTime < 50f)
            {
                return 1;
            }
            else if (gameTime < 80f)
            {
                return 2;
            }
            else if (gameTime < 100f)
            {
                return 3;
            }
            else if (gameTime < 140f)
            {
                return 4;
            }
            else if (gameTime < 180f)
            {
                return 5;
            }

            return 6;
        }

        /// <summary>
        /// Outside easy mode, queues a medkit when no avatar is detected, health is under 75% and a
        /// medkit is held, replacing any other queued item; the use still waits for consumableTimer
        /// and the 20 HP check in ProcessBotView.
        /// </summary>
        void DoMedkitIfNeeded(BotController bot)
        {
            if (!gameManager.IsEasyMode && bot.detectedAvatars.Count == 0 &&
                bot.avatarController.Health / ((float)bot.avatarController.MaxHealth) < 0.75f &&
                bot.avatarController.Inventory.ContainsKey(gameManager.ItemManager.MedkitItemId) && bot.avatarController.Inventory[gameManager.ItemManager.MedkitItemId] > 0)
            {
                bot.consumable = gameManager.ItemManager.MedkitItemId;
            }
        }

        /// <summary>
        /// One AI tick: fall check, perception, pickup of loot in reach, chest opening and
        /// loot-point tracking on every fifth frame, strafe flip, rethink timing with DoThink, and
        /// then the strategy's Do* method.
        /// </summary>
        private void ProcessAI(BotController bot)
        {
            if (bot.surpriseAmbush)
            {
                return;
            }

            if (bot.avatarController.CurrentState == AvatarController.State.Finishing || bot.avatarController.CurrentState == AvatarController.State.Parachute)
            {
                bot.fire = false;
                return;
            }

            // Below -0.6 local height the bot counts as fallen and takes 100 self-damage per tick
            // through HitBot.
            if (bot.avatarController.character.transform.localPosition.y < -0.6f)
            {
                HitBot(bot.avatarController.id, bot.avatarController, 1, 100f, false);
                return;
            }

            bot.speed = bot.avatarController.GetModifiedVelocityAttribute();
            bot.switchTimer -= Time.deltaTime;

            Vector3 pos = bot.avatarController.character.transform.position;

            if (bot.avatarController.CurrentState == AvatarController.State.Finishing)
            {
                return;
            }

            bot.detectedAvatars.Clear();
            bot.visibleAvatars.Clear();

            int attackingPlayersCount = 0;
            bot.nearAvatars.Clear();
            foreach (AvatarController ac in gameManager.AvatarManager.avatars)
            {
                if (ac.CurrentState == AvatarController.State.Dead || ac == bot.avatarController)
                {
                    continue;
                }

                Vector3 dif = ac.character.transform.position - pos;
                float dist = dif.magnitude;

                // Only non-bot avatars count as near; the local avatar is removed from the list
                // afterwards but still stops the bot from counting as alone.
                if (dist < 35f && !ac.IsBot)
                {
                    bot.nearAvatars.Add(ac.id);
                }

                // Within 25 units an avatar counts as attacking unless its look direction almost
                // matches the direction from the bot to it (dot of 0.8 or more), that is, unless
                // it looks away.
                if (dist < 25f)
                {
                    if (Vector3.Dot(dif.normalized, ac.LookDirection) < 0.8f)
                    {
                        attackingPlayersCount++;
                    }

                    if (dist < 20f)
                    {
                        if (!ac.Hidden && !Physics.Linecast(
                                ac.character.transform.localPosition + new Vector3(0f, ac.EyeHeight, 0f),
                                pos + new Vector3(0f, bot.avatarController.EyeHeight, 0f),
                                (1 << LayerMask.NameToLayer("Default"))))
                        {
                            bot.visibleAvatars.Add(ac.id);
                        }
                    }

                    if (!ac.Hidden || ac.lastVisibleTimeForBot + 5f > Time.smoothDeltaTime)
                    {
                        bot.detectedAvatars.Add(ac.id);
                    }
                }
            }

            if (bot.nearAvatars.Count == 0)
            {
                bot.aloneTimer += Time.deltaTime;
            }
            else
            {
                bot.aloneTimer -= Time.deltaTime;
            }

            bot.nearAvatars.Remove(gameManager.AvatarManager.LocalAvatarId);

            bot.aloneTimer = Mathf.Clamp(bot.aloneTimer, 0f, 10f);

            bool wantLoot = false;

            bot.wantItem = false;
            // wantItem was just cleared, so the pickup scan runs only while a loot instance is
            // targeted.
            if (bot.targetItemIntance >= 0 || bot.wantItem)
            {
                // Any item within 3.2 units counts, not only the targeted one; lootTimer grows by
                // the frame time for each item in reach, so it reaches 1.5 s sooner when several
                // lie close.
                foreach (KeyValuePair<int, LootManager.ItemInstance> ii in gameManager.LootManager.items)
                {
                    Vector3 diffLoot = ii.Value.gameObject.transform.position - pos;
                    if (diffLoot.magnitude <= 3.2f)
                    {
                        wantLoot = true;

                        bot.lootTimer += Time.deltaTime;
                        if (bot.lootTimer >= 1.5f)
                        {
                            // Weapons fill an empty primary first, then an empty secondary, each
                            // with three clips of ammo, or one more clip if ammo is already held.
                            // A weapon matching an equipped base weapon only adds a clip. Any
                            // other weapon is left, and the bot stops targeting it.
                            if (ii.Value.itemData is WeaponItemData)
                            {
                                int primary = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                                int secondary = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
                                int weapon1 = -1;
                                int weapon2 = -1;
                                int clip = ((WeaponItemData) Settings.Instance.itemSettings.GetItem(ii.Value.itemId)).GetAmmoInClip();

                                if (primary >= 0)
                                {
                                    weapon1 = Settings.Instance.itemSettings.Items[primary].baseItem;
                                }

                                if (secondary >= 0)
                                {
                                    weapon2 = Settings.Instance.itemSettings.Items[secondary].baseItem;
                                }

                                int weap = Settings.Instance.itemSettings.Items[ii.Value.itemId].baseItem;
                                if (primary < 0)
                                {
                                    if (bot.avatarController.HasItem(weap))
                                    {
                                        bot.avatarController.Inventory[weap] += clip;
                                    }
                                    else
                                    {
                                        bot.avatarController.Inventory[weap] = 3 * clip;
                                    }

                                    bot.avatarController.Equipment.EquipItem(ii.Value.itemId, EquipmentSlotType.None);
                                    bot.avatarController.CalculateAttributes();
                                    bot.avatarController.ResetWeapon(false);
                                    gameManager.LootManager.RemoveLootInstance(ii.Key);
                                    bot.targetItemIntance = -1;
                                    bot.tacticTimer = 99f;
                                    bot.wantItem = false;

                                    break;
                                }

                                if (secondary < 0)
                                {
                                    if (bot.avatarController.HasItem(weap))
                                    {
                                        bot.avatarController.Inventory[weap] += clip;
                                    }
                                    else
                                    {
                                        bot.avatarController.Inventory[weap] = 3 * clip;
                                    }

                                    bot.avatarController.Equipment.EquipItem(ii.Value.itemId, EquipmentSlotType.SecondaryWeapon);
                                    bot.avatarController.CalculateAttributes();
                                    bot.avatarController.ResetWeapon(false);
                                    gameManager.LootManager.RemoveLootInstance(ii.Key);
                                    bot.targetItemIntance = -1;
                                    bot.tacticTimer = 99f;
                                    bot.wantItem = false;

                                    break;
                                }

                                if (weap == weapon1 || weap == weapon2)
                                {
                                    if (bot.avatarController.HasItem(weap))
                                    {
                                        bot.avatarController.Inventory[weap] += clip;
                                    }
                                    else
                                    {
                                        bot.avatarController.Inventory[weap] = 3 * clip;
                                    }

                                    gameManager.LootManager.RemoveLootInstance(ii.Key);

                                    break;
                                }

                                bot.targetItemIntance = -1;
                                bot.tacticTimer = 99f;
                                bot.wantItem = false;
                            }
                            else if (ii.Value.itemData is ArmorItemData)
                            {
                                gameManager.LootManager.RemoveLootInstance(ii.Key);

                                bot.wantItem = false;
                                bot.targetItemIntance = -1;
                                bot.tacticTimer = 99f;
                                bot.avatarController.Armor += ((ArmorItemData) ii.Value.itemData).armorAmount;

                                break;
                            }
                            else
                            {
                                bot.wantItem = false;


                                bot.avatarController.Inventory[ii.Value.itemId] = 3;
                                gameManager.LootManager.RemoveLootInstance(ii.Key);
                                bot.targetItemIntance = -1;
                                bot.tacticTimer = 99f;

                                break;
                            }
                        }
                    }
                }
            }

            if (!wantLoot)
            {
                bot.lootTimer = 0f;
            }

            // Chest and loot-point checks run on one frame in five, offset by the bot id modulo 5,
            // which spreads the work of several bots over frames; their timers advance by 5 ×
            // deltaTime to match.
            int botIdReminder = bot.avatarController.id % 5;

            if (Time.frameCount % 5 == botIdReminder)
            {
                int targetChestId = -1;
                // Takes the first chest in the dictionary within openDistance, not the nearest
                // one.
                foreach (KeyValuePair<int, Chest.Chest> ii in gameManager.ChestManager.chests)
                {
                    Vector3 diffLoot = ii.Value.ChestBox.transform.position - pos;
                    if (diffLoot.magnitude < gameManager.chestLootSettings.openDistance)
                    {
                        targetChestId = ii.Key;
                        break;
                    }
                }

                if (targetChestId >= 0)
                {
                    bot.chestTimer += Time.deltaTime * 5f;
                    // After 80% of openTime the chest is unpacked, with a 30% chance to queue a
                    // mine as well.
                    if (bot.chestTimer >= gameManager.chestLootSettings.openTime * 0.8f)
                    {
                        if (Random.value < 0.3f)
                        {
                            bot.consumable = gameManager.ItemManager.MineItemId;
                        }

                        gameManager.ChestManager.UnpackChest(targetChestId);
                        bot.tacticTimer = 99f;
                    }
                }
                else
                {
                    bot.chestTimer = 0f;
                }

                // A loot point within 1.5 units is marked visited only when no chest is in range,
                // so the bot stays to open the chest first; only the three most recent visits are
                // kept.
                if (!botPartyStarted)
                {
                    int size = botLootPoints.childCount;
                    bool visit = false;
                    for (int i = 0; i < size; i++)
                    {
                        if (!bot.visitedLootPoints.Contains(i))
                        {
                            Vector3 diff = botLootPoints.GetChild(i).position - pos;
                            if (diff.magnitude < 1.5f)
                            {
                                visit = true;
                                if (targetChestId < 0)
                                {
                                    bot.visitedLootPoints.Add(i);
                                    bot.tacticTimer = 99f;
                                }
                            }
                        }
                    }

                    while (bot.visitedLootPoints.Count > 3)
                    {
                        bot.visitedLootPoints.RemoveAt(0);
                    }

                    if (visit)
                    {
                        bot.visitTimer += Time.deltaTime * 5f;
                    }
                    else
                    {
                        bot.visitTimer = 0f;
                    }
                }
            }

            bot.strafeTimer -= Time.deltaTime;
            if (bot.strafeTimer < 0)
            {
                bot.strafeTimer = GetReactionTime() * 11f;
                bot.strafeLeft = !bot.strafeLeft;
            }

            // Perception changes move the next rethink closer: +0.75 s when the attacker count
            // changes, +1.5 s when the detected count changes, and +1.65 s when health crosses a
            // 20-point band, e.g. from 61 to 59 HP.
            if (bot.oldAttackingAvatars != attackingPlayersCount)
            {
                bot.strategyTimer += 0.75f;
            }

            if (bot.oldDetectedAvatars != bot.detectedAvatars.Count)
            {
                bot.strategyTimer += 1.5f;
            }

            if (Mathf.FloorToInt(bot.oldHp / 20f) != Mathf.FloorToInt(bot.avatarController.Health / 20))
            {
                bot.strategyTimer += 1.65f;
            }

            bot.oldAttackingAvatars = attackingPlayersCount;
            bot.oldDetectedAvatars = bot.detectedAvatars.Count;
            bot.oldHp = bot.avatarController.Health;

            // A kneeling bot retreats without running DoThink.
            if (bot.avatarController.CurrentState == AvatarController.State.Knee)
            {
                bot.strategy = BotStrategy.Retreat;
            }
            else
            {
                bot.strategyTimer += Time.deltaTime;

                // A rethink happens after 12 s in any strategy, or after 4.5 s in SeekLoot, 3.5 s
                // in AttackMove and 5 s in Retreat; tacticTimer 99 makes the new strategy plan its
                // path at once.
                bool bigtime = bot.strategyTimer > 12f;

                bool needthink = bigtime;

                needthink |= (bot.strategy == BotStrategy.SeekLoot) && (bot.strategyTimer > 4.5f);
                needthink |= ((bot.strategy == BotStrategy.AttackMove) && bot.strategyTimer > 3.5f);
                needthink |= ((bot.strategy == BotStrategy.Retreat) && bot.strategyTimer > 5f);

                if (needthink)
                {
                    bot.strategyTimer = 0f;
                    bot.tacticTimer = 99f;
                    DoThink(bot);
                }
            }

            bot.tacticTimer += Time.deltaTime;

            bot.fire = false;

            // Facing follows the agent's velocity when it exceeds about 0.32 units/s (0.1
            // squared); otherwise the previous look is kept.
            if (bot.navAgent.velocity.sqrMagnitude > 0.1f)
            {
                bot.look = bot.navAgent.velocity.normalized;
            }

            // These intents are cleared on each tick, so a strategy keeps them only by setting
            // them again each time.
            bot.isSeat = false;
            bot.avatarController.TargetLocked = false;
            bot.avatarController.TargetId = -1;
            bot.wantSprint = false;

            switch (bot.strategy)
            {
                case BotStrategy.Retreat:
                    DoRetreat(bot);
                    break;

                case BotStrategy.SeekLoot:
                    DoSeekLoot(bot);
                    break;

                case BotStrategy.Chase:
                    DoChase(bot);
                    break;

                case BotStrategy.AttackMove:
                    DoAttackMove(bot);
                    break;

                case BotStrategy.Ambush:
                    DoAmbush(bot);
                    break;

                default:
                    break;
            }

            // ProcessBotView sets the agent speed again from bot.speed.
            bot.navAgent.speed = bot.speed * bot.GetSprintSpeedMultuiplier();
        }

        /// <summary>
        /// Chooses the strategy by comparing how fast the bot could die with how fast it could kill
        /// the detected enemies, adding projected zone damage, and rolling against the resulting
        /// fight priority. For Chase and Retreat it may also send the bot to a nearby chest or loot
        /// item.
        /// </summary>
        private void DoThink(BotController bot)
        {
            int primaryWeaponItemId = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            bool havePrimaryWeapon = primaryWeaponItemId >= 0;
            bool haveSecondaryWeapon = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) >= 0;

            float botHP = bot.avatarController.Health;

            // Easy mode rates the bot as if it had full health.
            if (gameManager.IsEasyMode)
            {
                botHP = (float) bot.avatarController.MaxHealth;
            }

            // The bot's own damage rating: 10 unarmed, otherwise 70 raised by 15% per rarity tier,
            // so tier 2 gives 70 × 1.3 = 91.
            float myDangerAmount = 0f;

            if (!havePrimaryWeapon)
            {
                myDangerAmount += 10f;
            }
            else
            {
                myDangerAmount += 70f;
                int weaponTier = (int) Settings.Instance.itemSettings.Items[primaryWeaponItemId].data.rarity;
                myDangerAmount *= 1f + 0.15f * weaponTier;
            }

            float dangerAmount_ = 10f;
            float detectedHealthSum = 0f;

            // Dead and kneeling avatars are skipped. A visible enemy that is not looking away (dot
            // below 0.9) adds its weapon rating, or 10 unarmed (20 within 2.5 units); other
            // enemies add 20 if armed and 2 if not.
            foreach (int anotherAvatar in bot.detectedAvatars)
            {
                AvatarController ac = gameManager.AvatarManager.GetAvatar(anotherAvatar);

                if (ac == null || ac.CurrentState == AvatarController.State.Dead || ac.CurrentState == AvatarController.State.Knee)
                {
                    continue;
                }

                bool visible = !Physics.Linecast(
                        ac.character.transform.localPosition + new Vector3(0f, ac.EyeHeight, 0f),
                        bot.avatarController.character.transform.localPosition + new Vector3(0f, bot.avatarController.EyeHeight, 0f),
                        (1 << LayerMask.NameToLayer("Default")));

                int primaryOfAnother = ac.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                bool anotherHavePrimaryWeapon = primaryOfAnother >= 0;

                Vector3 difference = ac.character.transform.position - bot.avatarController.character.transform.position;
                float distanceToAnother = difference.magnitude;

                if (ac.CurrentState != AvatarController.State.Knee && ac.CurrentState != AvatarController.State.Finishing)
                {
                    bool attackFromBack = Vector3.Dot(difference.normalized, ac.LookDirection) < 0.9f;

                    float detectionValue = 0f;

                    if (attackFromBack && visible)
                    {
                        if (!anotherHavePrimaryWeapon)
                        {
                            detectionValue += distanceToAnother < 2.5f ? 20f : 10f;
                        }
                        else
                        {
                            detectionValue += 70f;
                            int weaponTier = (int) Settings.Instance.itemSettings.Items[primaryOfAnother].data.rarity;
                            detectionValue *= 1f + 0.15f * weaponTier;
                        }

                        // In easy mode, when the local player is the only visible avatar, this
                        // client's first three bots (ids below base + 3) add 10000. The others
                        // weigh the player at 1.75 times unless they are already chasing the
                        // player.
                        if (gameManager.IsEasyMode && ac.isLocalAvatar && bot.visibleAvatars.Count == 1)
                        {
                            bool chasingMe = bot.targetId == gameManager.AvatarManager.LocalAvatarId;
                            bool myFriend = bot.avatarController.id < (BotAvatarIdOffset + 50 * gameManager.AvatarManager.LocalAvatar.id + 3);

                            if (myFriend)
                            {
                                dangerAmount_ += 10000f;
                            }
                            else
                            {
                                if (!chasingMe)
                                {
                                    dangerAmount_ += detectionValue * 1.75f;
                                }
                                else
                                {
                                    dangerAmount_ += detectionValue;
                                }
                            }
                        }
                        else
                        {
                            dangerAmount_ += detectionValue;
                        }
                    }
                    else
                    {
                        dangerAmount_ += anotherHavePrimaryWeapon ? 20f : 2f;
                    }

                    detectedHealthSum += ac.Health;
                }
            }



            // Projected zone damage on the way into the next circle is added to the danger; if it
            // plus 80 is more than the bot's health, the fight priority starts at 0.
            float timeToSafeZone = GetTimeToSafeZone(bot);
            float timeDamage = 0f;

            if (timeToSafeZone > 0f)
            {
                timeDamage = GetExtimatedDamageFromZone(bot, timeToSafeZone);
            }

            dangerAmount_ += timeDamage;

            float fightPriority = 1f;

            if (timeDamage + 80f > botHP)
            {
                fightPriority = 0f;
            }
            else if (detectedHealthSum > 0)
            {
                // Time to die is health / danger and time to kill is enemy health / own rating;
                // priority = 1.333 - 1.667 × kill / (die + kill), clamped to 0 to 1. Equal times
                // give 0.5, and a kill time a quarter of the die time gives 1.
                float timeToKillMe = botHP / dangerAmount_;
                float timeToKillEnemies = detectedHealthSum / myDangerAmount;

                fightPriority = Mathf.Clamp01(1.3333334f - ((1.6666666f * timeToKillEnemies) / (timeToKillMe + timeToKillEnemies)));

                // A time to kill under 0.5 sets the priority to 1.
                if (timeToKillEnemies < 0.5f)
                {
                    fightPriority = 1f;
                }
            }


            float gameTime = gameManager.GameTime;

            // The product of two uniform values leans toward 0, so the bot fights with probability
            // p - p·ln p: at the floor of 0.35 that is about 72%.
            float fightValue = Random.value * Random.value;

            // After 180 s the priority becomes 1, except that below 0.05 it becomes 1 only 85% of
            // the time and 0 otherwise.
            if (gameTime > 180f)
            {
                if (fightPriority < 0.05f)
                {
                    fightPriority = Random.value > 0.15f ? 1f : 0f;
                }
                else
                {
                    fightPriority = 1f;
                }
            }
            else
            {
                fightPriority = Mathf.Clamp(fightPriority, 0.35f, 1f);
            }

            bool wantFight = fightValue <= fightPriority;

            float minDistToLocalAvatar = 999f;
            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                Vector3 difToLocalAvatar = gameManager.AvatarManager.LocalAvatar.character.transform.position -
                                           bot.avatarController.character.transform.position;
                minDistToLocalAvatar = difToLocalAvatar.magnitude;
            }

            if (bot.isSeat)
            {
                bot.strategy = BotStrategy.Ambush;
            }
            else if (!wantFight)
            {
                // A bot that will not fight retreats, with a 1.5 s delay before its next
                // consumable, when someone is visible and the local avatar is within 17 units;
                // otherwise it seeks loot.
                if (bot.visibleAvatars.Count > 0 && minDistToLocalAvatar < 17f)
                {
                    bot.consumableTimer = 1.5f;
                    bot.strategy = BotStrategy.Retreat;
                }
                else
                {
                    bot.strategy = BotStrategy.SeekLoot;
                }
            }
            else if (bot.visibleAvatars.Count > 0)
            {
                // A bot with no weapons chases only when the priority is above 0.8, and in easy
                // mode not when the only visible avatar is the kneeling local player.
                if (!havePrimaryWeapon && !haveSecondaryWeapon)
                {
                    if (fightPriority > 0.8f)
                    {
                        if (gameManager.IsEasyMode && bot.visibleAvatars.Count == 1)
                        {
                            AvatarController otherAvatar = gameManager.AvatarManager.GetAvatar(bot.visibleAvatars[0]);
                            if (otherAvatar.isLocalAvatar && otherAvatar.CurrentState == AvatarController.State.Knee)
                            {
                                bot.strategy = BotStrategy.SeekLoot;
                            }
                            else
                            {
                                bot.strategy = BotStrategy.Chase;
                            }
                        }
                        else
                        {
                            bot.strategy = BotStrategy.Chase;
                        }
                    }
                    else
                    {
                        bot.strategy = BotStrategy.SeekLoot;
                    }
                }
                else
                {
                    bot.strategy = BotStrategy.Chase;
                }
            }
            else if (havePrimaryWeapon)
            {
                bot.strategy = BotStrategy.AttackMove;
            }
            else
            {
                bot.strategy = BotStrategy.SeekLoot;
            }

            // Unarmed bots look for items 85% of the time and armed ones 10%. A chest within 10
            // units wins; otherwise the nearest loot of the other kind (non-weapons for armed
            // bots, weapons for unarmed ones) that is within 13 units and closer than the nearest
            // chest becomes the target.
            if (bot.strategy == BotStrategy.Chase || bot.strategy == BotStrategy.Retreat)
            {
                bot.wantItem = false;

                bool wantWeapon = havePrimaryWeapon || haveSecondaryWeapon;
                int targetItem = -1;
                Vector3 targetPosition = Vector3.zero;

                if ((!wantWeapon && Random.value < 0.85f) || (wantWeapon && Random.value < 0.1f))
                {
                    float dist = float.MaxValue;


                    foreach (var ch in gameManager.ChestManager.chests)
                    {
                        Vector3 diffLoot = ch.Value.ChestBox.transform.position - bot.avatarController.character.transform.position;
                        float distanceToLoot = diffLoot.magnitude;

                        if (distanceToLoot < dist)
                        {
                            dist = distanceToLoot;
                            targetPosition = ch.Value.ChestBox.transform.position;
                        }
                    }

                    if (dist < 10f)
                    {
                        bot.wantItem = true;
                        bot.target = targetPosition;
                    }
                    else
                    {
                        foreach (var ii in gameManager.LootManager.items)
                        {
                            bool isWeapon = ii.Value.itemData is WeaponItemData;

                            if (wantWeapon != isWeapon)
                            {
                                Vector3 diffLoot = ii.Value.gameObject.transform.position - bot.avatarController.character.transform.position;
                                float distanceToLoot = diffLoot.magnitude;

                                if (distanceToLoot < dist)
                                {
                                    targetPosition = ii.Value.gameObject.transform.position;
                                    targetItem = ii.Key;
                                    dist = distanceToLoot;
                                }
                            }
                        }

                        if (targetItem >= 0 && dist < 13f)
                        {
                            bot.targetItemIntance = targetItem;
                            bot.target = targetPosition;
                            bot.wantItem = true;
                        }
                    }
                }
            }

            bot.wantFinish = Random.value < 0.35f;

            // A bot holding only a secondary switches to it once switchTimer has run out.
            if (bot.switchTimer < 0f && !havePrimaryWeapon && haveSecondaryWeapon)
            {
                bot.avatarController.SwitchWeapon();
                bot.switchTimer = 2f;
            }
        }




        /// <summary>
        /// Every 3 s of tacticTimer it chooses an unvisited loot point, swaps it for a nearby loot
        /// item that is more than 2 units closer, may queue a trap or mine when nobody is visible,
        /// and paths to the target. Sprint is wanted whenever no avatar is visible.
        /// </summary>
        private void DoSeekLoot(BotController bot)
        {
            bot.wantSprint = bot.visibleAvatars.Count == 0;

            if (bot.tacticTimer < 3f)
            {
                return;
            }

            Vector3 pos = bot.avatarController.character.transform.position;

            bot.tacticTimer = 0;

            float distance = float.MaxValue;
            int itemIndex = -1;

            bot.target = GetUnvisitedLootPoint(bot, out int lootPointId);

            Vector3 diff = bot.target - pos;
            float distToTaget = diff.magnitude;

            int primaryWeaponItemId = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            int secondaryWeaponItemId = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);

            int primaryWeapon = -1;
            int secondaryWeapon = -1;

            if (primaryWeaponItemId >= 0)
            {
                primaryWeapon = Settings.Instance.itemSettings.Items[primaryWeaponItemId].baseItem;
            }

            if (secondaryWeaponItemId >= 0)
            {
                secondaryWeapon = Settings.Instance.itemSettings.Items[secondaryWeaponItemId].baseItem;
            }

            // A weapon with a range above 21 counts as the long-range class in the filter below.
            bool weaponIsSniper = bot.avatarController.attributes.GetCalculatedValue(AttributeType.WeaponRange) > 21f;

            foreach (var ii in gameManager.LootManager.items)
            {
                Vector3 diffLoot = ii.Value.gameObject.transform.position - pos;
                float distanceToLoot = diffLoot.magnitude;

                // Items within 14 units are candidates. With both slots filled, a weapon counts
                // only if it matches an equipped base weapon. With only a primary, a weapon counts
                // only if its range class differs from the current one. Non-weapons, and any
                // weapon when there is no primary, always count.
                if (distanceToLoot < distance && distanceToLoot < 14f)
                {
                    if (ii.Value.itemData is WeaponItemData && primaryWeaponItemId >= 0)
                    {
                        if (secondaryWeaponItemId >= 0)
                        {
                            int weaponIdOfInstance = Settings.Instance.itemSettings.Items[ii.Value.itemId].baseItem;

                            if (weaponIdOfInstance != primaryWeapon && weaponIdOfInstance != secondaryWeapon)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            bool isSniper = false;
                            foreach (var at in ii.Value.itemData.baseAttributeValues)
                            {
                                if (at.attributeType == AttributeType.WeaponRange)
                                {
                                    isSniper = at.value > 21f;
                                    break;
                                }
                            }

                            if (isSniper == weaponIsSniper)
                            {
                                continue;
                            }
                        }
                    }

                    distance = distanceToLoot;
                    itemIndex = ii.Key;
                }
            }

            if (itemIndex > 0 && distance < distToTaget - 2f && distance < 14f)
            {
                LootManager.ItemInstance ll = gameManager.LootManager.items[itemIndex];
                bot.target = ll.gameObject.transform.position;
                bot.targetItemIntance = itemIndex;
            }

            // When nobody is visible, a trap is queued half the time if held, otherwise a mine.
            if (bot.visibleAvatars.Count == 0)
            {
                if (bot.avatarController.HasItem(gameManager.ItemManager.TrapItemId) && Random.value < 0.5f)
                {
                    bot.consumable = gameManager.ItemManager.TrapItemId;
                }
                else
                {
                    bot.consumable = gameManager.ItemManager.MineItemId;
                }
            }

            bot.navEnabled = true;
            bot.navAgent.isStopped = false;
            NavMeshPath path = new NavMeshPath();

            if (bot.navAgent.CalculatePath(bot.target, path))
            {
                bot.navAgent.SetPath(path);
            }

            DoMedkitIfNeeded(bot);
        }

        /// <summary>
        /// Queues a roll (a shield 10% of the time, if held) unless the bot is heading for an item,
        /// always wants sprint, and every 3 s, or on arriving within 2 units, plans a new escape
        /// target away from the threats.
        /// </summary>
        private void DoRetreat(BotController bot)
        {
            bot.targetId = -1;

            if (!bot.wantItem)
            {
                bot.consumable = gameManager.ItemManager.RollItemId;

                if (Random.value < 0.1f && bot.avatarController.HasItem(gameManager.ItemManager.ShieldItemId))
                {
                    bot.consumable = gameManager.ItemManager.ShieldItemId;
                }
            }
            else
            {
                bot.consumable = -1;
            }

            bot.wantSprint = true;

            if (Vector3.SqrMagnitude(bot.avatarController.character.transform.position - bot.target) < 4f)
            {
                bot.tacticTimer = 99f;
            }

            if (bot.tacticTimer < 3f)
            {
                return;
            }

            bot.tacticTimer = 0f;
            Vector2 c = gameManager.ZoneInfoProcessor.GetZoneInfo(0f).nextZone.center;

            // Starts with a 0.2 term pointing away from the next zone center and adds unit vectors
            // toward each visible standing enemy and toward the local player; negating the sum
            // gives a direction away from the threats with a slight pull toward the zone center.
            Vector3 sample = -(new Vector3(
                    gameManager.MapOffset.x + c.x,
                    gameManager.MapOffset.y,
                    gameManager.MapOffset.z + c.y) - bot.avatarController.character.transform.position).normalized * 0.2f;

            bot.retreat = false;

            bool attackerIsLocal = false;

            foreach (int anotherAvatar in bot.visibleAvatars)
            {
                AvatarController ac = gameManager.AvatarManager.GetAvatar(anotherAvatar);
                if (ac == null || ac.CurrentState == AvatarController.State.Dead || ac.CurrentState == AvatarController.State.Knee)
                {
                    continue;
                }

                Vector3 dif = ac.character.transform.position - bot.avatarController.character.transform.position;
                dif.y = 0f;
                dif.Normalize();
                sample += dif;

                if (ac.isLocalAvatar)
                {
                    attackerIsLocal = true;
                }
            }

            if (!attackerIsLocal && gameManager.AvatarManager.LocalAvatar != null)
            {
                Vector3 dif = gameManager.AvatarManager.LocalAvatar.character.transform.position - bot.avatarController.character.transform.position;
                dif.y = 0f;
                dif.Normalize();
                sample += dif;
            }

            sample = -sample.normalized;

            // An item target is kept only if it lies roughly along the escape direction (dot of at
            // least 0.3).
            if (bot.wantItem)
            {
                if (Vector3.Dot((bot.target - bot.avatarController.character.transform.position).normalized, sample) < 0.3f)
                {
                    bot.wantItem = false;
                }
            }

            if (!bot.wantItem)
            {
                bot.target = GetFarSpawnPointOnLine(bot, sample);
            }

            bot.navEnabled = true;
            bot.navAgent.isStopped = false;
            NavMeshPath path = new NavMeshPath();

            if (bot.navAgent.CalculatePath(bot.target, path))
            {
                bot.navAgent.SetPath(path);
            }

            DoMedkitIfNeeded(bot);
        }

        /// <summary>
        /// Every 5 s it paths to a waypoint lying ahead toward the local avatar, or toward the
        /// current zone center when there is no local avatar.
        /// </summary>
        private void DoAttackMove(BotController bot)
        {
            if (bot.tacticTimer < 5f)
            {
                return;
            }

            bot.tacticTimer = 0f;

            Vector3 localAvatarPos = Vector3.zero;
            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                localAvatarPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            }
            else
            {
                Vector2 c = gameManager.ZoneInfoProcessor.GetZoneInfo(0f).curZone.center;
                localAvatarPos = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);
            }

            Vector3 diff = localAvatarPos - bot.avatarController.character.transform.position;
            diff.Normalize();
            
            bot.target = GetFarSpawnPointOnLine(bot, diff);
            bot.navEnabled = true;
            bot.navAgent.isStopped = false;
            NavMeshPath path = new NavMeshPath();

            if (bot.navAgent.CalculatePath(bot.target, path))
            {
                bot.navAgent.SetPath(path);
            }
        }



        private void DoAmbush(BotController bot)
        {
            // A visible standing enemy within 10 units makes the bot stand up and forces a
            // rethink.
            if (bot.visibleAvatars.Count > 0)
            {
                foreach (int anotherAvatar in bot.visibleAvatars)
                {
                    AvatarController ac = gameManager.AvatarManager.GetAvatar(anotherAvatar);

                    if (ac == null
                        || ac.CurrentState == AvatarController.State.Dead
                        || ac.CurrentState == AvatarController.State.Knee)
                    {
                        continue;
                    }

                    float dist = (ac.character.transform.position - bot.avatarController.character.transform.position).magnitude;
                    dist = Mathf.Clamp(dist, 0f, 25f);

                    bool close = dist <= 10;

                    if (close)
                    {
                        bot.isSeat = false;
                        bot.strategyTimer = 99f;

                        return;
                    }
                }
            }

            // Between re-plans it only checks for arrival: within 0.5 units of the target the bot
            // stops and crouches.
            if (bot.tacticTimer < 2f)
            {
                if ((bot.target - bot.navAgent.nextPosition).magnitude < 0.5f)
                {
                    bot.navEnabled = false;
                    bot.navAgent.isStopped = true;
                    bot.offsetVector = Vector3.zero;
                    bot.isSeat = true;
                }

                return;
            }

            bot.tacticTimer = 0f;
            // Every 2 s it picks a hide point and either crouches there or paths to it.
            bot.target = GetHidePoint(bot);

            if ((bot.target - bot.navAgent.nextPosition).magnitude < 0.5f)
            {
                bot.navEnabled = false;
                bot.navAgent.isStopped = true;
                bot.offsetVector = Vector3.zero;
                bot.isSeat = true;
            }
            else
            {
                bot.navEnabled = true;
                bot.navAgent.isStopped = false;
                NavMeshPath path = new NavMeshPath();

                if (bot.navAgent.CalculatePath(bot.target, path))
                {
                    bot.navAgent.SetPath(path);
                }
            }

            DoMedkitIfNeeded(bot);
        }

        /// <summary>
        /// Every 3.5 s it picks the target again. Each frame it then works out line of sight and
        /// either keeps shooting during the reaction window or plans its movement again: direct
        /// strafing when in sight, pathing otherwise. It also queues consumables by distance.
        /// </summary>
        private void DoChase(BotController bot)
        {
            if (bot.tacticTimer > 3.5f)
            {
                bot.targetId = -1;
                bot.tacticTimer = 0f;

                AvatarController targetAvatar = null;
                float maxWeight = 0f;

                foreach (int anotherAvatar in bot.detectedAvatars)
                {
                    AvatarController ac = gameManager.AvatarManager.GetAvatar(anotherAvatar);

                    if (ac == null || ac.CurrentState == AvatarController.State.Dead )
                    {
                        continue;
                    }

                    if (gameManager.IsEasyMode && ac.isLocalAvatar && ac.CurrentState == AvatarController.State.Knee)
                    {
                        continue;
                    }

                    if (ac.Hidden && ac.lastVisibleTimeForBot + 5f < Time.smoothDeltaTime)
                    {
                        continue;
                    }

                    bool inStealthMode = ac.InStealthMode || ac.Hidden;
                    bool invisibleForMe = !inStealthMode;

                    if (inStealthMode)
                    {
                        for (int s = 0; s < ac.stealthAvatarZoneInvisibleIds.Count; s++)
                        {
                            if (bot.avatarController.InInvisibleZone(ac.stealthAvatarZoneInvisibleIds[s]))
                            {
                                invisibleForMe = true;
                                break;
                            }
                        }
                    }

                    // The flag holds when the avatar is out of stealth, or the bot stands in one
                    // of its invisibility zones, or it moves faster than 0.5 units/s or presses
                    // Fire or Melee; an active Invisibility buff clears it.
                    bool amIvisibleForHim = invisibleForMe || ac.Velocity.sqrMagnitude > 0.25f || ac.Buttons == Buttons.Fire || ac.Buttons == Buttons.Melee;

                    amIvisibleForHim &= !ac.buffs[(int)BuffType.Invisibility].isActive;

                    Vector3 dif = ac.character.transform.position - bot.avatarController.character.transform.position;
                    float dist = Mathf.Clamp(dif.magnitude, 0f, 18f);

                    // behind is set when that flag holds and the avatar faces almost straight at
                    // the bot (dot below -0.8).
                    bool behind = amIvisibleForHim;
                    if (behind)
                    {
                        behind &= Vector3.Dot(dif.normalized, ac.LookDirection) < -0.8f;
                    }

                    // Score = 0.8 × closeness (0 at 18 units or more) + 0.5 × share of missing
                    // health + 0.3 if behind + 0.25 if kneeling + 0.85 if the flag holds. At 9
                    // units, half health, flag set and not behind: 0.4 + 0.25 + 0.85 = 1.5.
                    float weight = (18f - dist) / 18f * 0.8f; //distance
                    weight += (1f - (float) ac.Health / ac.MaxHealth) * 0.5f;
                    weight += behind ? 0.3f : 0f;
                    weight += ac.CurrentState == AvatarController.State.Knee ? 0.25f : 0f;
                    weight += amIvisibleForHim ? 0.85f : 0f;

                    if (weight > maxWeight)
                    {
                        maxWeight = weight;
                        targetAvatar = ac;
                    }
                }

                // Without a scored target the first detected avatar is taken; with none detected,
                // strategyTimer 99 forces a rethink.
                if (targetAvatar != null)
                {
                    bot.targetId = targetAvatar.id;
                }
                else if (bot.detectedAvatars.Count > 0)
                {
                    bot.targetId = bot.detectedAvatars[0];
                }
                else
                {
                    bot.strategyTimer = 99f;
                }
            }

            AvatarController enemyAvatar = gameManager.AvatarManager.GetAvatar(bot.targetId);
            if (enemyAvatar == null || enemyAvatar.CurrentState == AvatarController.State.Dead)
            {
                bot.targetId = -1;
                bot.tacticTimer = 99f;

                return;
            }

            Vector3 difference = enemyAvatar.character.transform.position - bot.avatarController.character.transform.position;
            float distance = difference.magnitude;

            bool enemyCanSeeMe = false;

            // A kneeling target within 10 units counts as knocked out, and the bot may go in to
            // finish it.
            bool heKnockedOut = distance < 10f && enemyAvatar.CurrentState == AvatarController.State.Knee;

            if (gameManager.IsEasyMode && enemyAvatar.isLocalAvatar && heKnockedOut)
            {
                bot.targetId = -1;
                bot.tacticTimer = 99f;

                return;
            }

            // A kneeling target stops counting as knocked out when more than two visible avatars
            // lie in the bot's forward cone (dot above 0.8).
            if (heKnockedOut)
            {
                int otherAround = 0;
                foreach (int anotherAvatar in bot.visibleAvatars)
                {
                    AvatarController ac = gameManager.AvatarManager.GetAvatar(anotherAvatar);
                    if (ac == null || ac.CurrentState == AvatarController.State.Dead)
                    {
                        continue;
                    }

                    Vector3 acDif = ac.character.transform.position - bot.avatarController.character.transform.position;

                    if (Vector3.Dot(acDif.normalized, bot.avatarController.LookDirection) > 0.8f)
                    {
                        otherAround++;
                    }
                }

                if (otherAround > 2)
                {
                    heKnockedOut = false;
                }
            }

            bool refuge = enemyAvatar.InStealthMode || enemyAvatar.Hidden;
            bool refugeInvisibletForMe = !refuge;
            if (refuge)
            {
                for (int s = 0; s < enemyAvatar.stealthAvatarZoneInvisibleIds.Count; s++)
                {
                    if (bot.avatarController.InInvisibleZone(enemyAvatar.stealthAvatarZoneInvisibleIds[s]))
                    {
                        refugeInvisibletForMe = true;
                        break;
                    }
                }
            }

            // The enemy can see the bot when nothing of the Default layer blocks their eye line
            // and the same stealth, movement and button rules as the target scoring hold.
            if (!heKnockedOut)
            {
                enemyCanSeeMe = !Physics.Linecast(
                        enemyAvatar.character.transform.localPosition + new Vector3(0f, enemyAvatar.EyeHeight, 0f),
                        bot.avatarController.character.transform.localPosition + new Vector3(0f, bot.avatarController.EyeHeight, 0f),
                        (1 << LayerMask.NameToLayer("Default")));

                enemyCanSeeMe &= refugeInvisibletForMe
                        || enemyAvatar.Velocity.sqrMagnitude > 0.25f
                        || enemyAvatar.Buttons == Buttons.Fire
                        || enemyAvatar.Buttons == Buttons.Melee;

                enemyCanSeeMe &= !enemyAvatar.buffs[(int)BuffType.Invisibility].isActive;
            }

            if (enemyCanSeeMe)
            {
                enemyAvatar.lastVisibleTimeForBot = Time.timeSinceLevelLoad;
            }

            // While reactionTimer runs, movement plans stay and only aim and fire update: finish a
            // kneeling target from under 3 units when wantFinish is set, otherwise fire when seen
            // and under 17 units; the bot keeps looking at the enemy for 3 s after losing sight.
            if (bot.reactionTimer > 0f)
            {
                bot.reactionTimer -= Time.deltaTime;

                if (heKnockedOut && bot.wantFinish)
                {
                    bot.fire = distance < 3f;
                }
                else
                {
                    bot.fire = enemyCanSeeMe && distance < 17f;
                }

                if (bot.fire)
                {
                    bot.look = difference.normalized;
                }
                else if (enemyCanSeeMe || enemyAvatar.lastVisibleTimeForBot + 3f > Time.timeSinceLevelLoad)
                {
                    bot.look = difference.normalized;
                }
                else
                {
                    bot.look = (bot.target - bot.avatarController.character.transform.position).normalized;
                }

                bot.fire &= enemyAvatar.CurrentState != AvatarController.State.Parachute;

                bot.avatarController.TargetId = bot.targetId;
                bot.avatarController.TargetLocked = enemyCanSeeMe;

                bot.wantSprint = !bot.fire && distance > 10f && (bot.avatarController.stamina > 0.9f || bot.avatarController.IsSprint);

                return;
            }

            // Melee range is 1.4 by default and 80% of the WeaponRange attribute with a primary;
            // while reloading it is 11. An unarmed bot gets no reaction pause, and a kneeling one
            // keeps 1.4.
            float weaponRange = 1.4f;
            bot.reactionTimer = GetReactionTime();

            int primary = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            int secondary = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);

            if (bot.avatarController.CurrentState != AvatarController.State.Knee)
            {
                if (primary >= 0)
                {
                    weaponRange = bot.avatarController.attributes.GetCalculatedValue(AttributeType.WeaponRange) * 0.8f;
                }
                else
                {
                    bot.reactionTimer = 0f;
                }

                if (bot.avatarController.CurWeaponState == AvatarController.WeaponState.Reloading)
                {
                    weaponRange = 11f;
                }

                // Weapons are switched when range and distance lie on opposite sides of 11 units:
                // a long-range weapon with the enemy closer than 11, or a short-range one with the
                // enemy farther away.
                if (bot.switchTimer < 0f && secondary >= 0)
                {
                    if (weaponRange > 11f && distance < 11f)
                    {
                        bot.avatarController.SwitchWeapon();
                        bot.switchTimer = 2f;
                    }
                    else if (weaponRange < 11f && distance > 11f)
                    {
                        bot.avatarController.SwitchWeapon();
                        bot.switchTimer = 2f;
                    }
                }
            }


            // In sight and not heading for an item, the bot steers directly: toward the enemy
            // beyond 1.25 × range, away from it inside 0.75 × range, holding distance in between.
            // With a range of 10 it closes in beyond 12.5 units and backs off under 7.5.
            if (!bot.wantItem && enemyCanSeeMe && !heKnockedOut)
            {
                if (distance > weaponRange * 1.25f)
                {
                    bot.offsetVector.x = difference.x;
                    bot.offsetVector.z = difference.z;
                    bot.offsetVector.Normalize();
                }
                else if (distance < weaponRange * 0.75f)
                {
                    bot.offsetVector.x = -difference.x;
                    bot.offsetVector.z = -difference.z;
                    bot.offsetVector.Normalize();
                }
                else
                {
                    bot.offsetVector.Set(0f, 0f, 0f);
                }

                Vector3 offset = default;
                // (-z, x) turns the horizontal offset 90 degrees to the left and (z, -x) to the
                // right; the 0.7 sideways part makes the bot circle while it fights.
                if (bot.strafeLeft)
                {
                    offset.x = -difference.z;
                    offset.z = difference.x;
                }
                else
                {
                    offset.x = difference.z;
                    offset.z = -difference.x;
                }

                bot.offsetVector += offset.normalized * 0.7f;

                RaycastHit hit;

                // A 0.3-radius sphere cast 3 units ahead slides the move along an obstacle; if a
                // thinner 0.2 cast still hits, the move is reversed.
                if (Physics.SphereCast(bot.avatarController.character.center.position, 0.3f, bot.offsetVector, out hit, 3f, collisionMask))
                {
                    ClipVelocity(ref bot.offsetVector, hit.normal, 1.3f);
                }

                if (Physics.SphereCast(bot.avatarController.character.center.position, 0.2f, bot.offsetVector, out hit, 3f, collisionMask))
                {
                    bot.offsetVector = -bot.offsetVector;
                }

                bot.target = enemyAvatar.character.transform.position;
                bot.navAgent.isStopped = true;
                bot.navEnabled = false;
                bot.fire = enemyCanSeeMe;
                bot.fire &= enemyAvatar.CurrentState != AvatarController.State.Parachute;
            }
            else
            {
                // Out of sight, a human target is approached through a waypoint toward it, while
                // bots and knocked-out targets are approached directly; an item target is kept
                // unless the enemy is knocked out.
                if (!bot.wantItem || heKnockedOut)
                {
                    if (!enemyAvatar.IsBot && !heKnockedOut)
                    {
                        bot.target = GetFarSpawnPointOnLine(bot, difference.normalized);
                    }
                    else
                    {
                        bot.target = enemyAvatar.character.transform.position;
                    }
                }

                // The target point is shifted by the negated LookDirection.
                bot.target -= bot.avatarController.LookDirection;

                bot.navEnabled = true;
                bot.navAgent.isStopped = false;
                NavMeshPath path = new NavMeshPath();

                if (bot.navAgent.CalculatePath(bot.target, path))
                {
                    bot.navAgent.SetPath(path);
                }
            }

            // Unseen at 7 to 15 units: grenade 35%, molotov 25%; unseen beyond 15: turret 33% if
            // held. Seen at 5 to 15: 40% chance for a molotov if held, else a boulder half the
            // time if held, else a grenade. Seen beyond 15: 3% for a turret, shield or berserk,
            // whichever is held first, and 5% for a trap or mine.
            if (!enemyCanSeeMe)
            {
                if (distance < 15f && distance > 7f)
                {
                    float toss = Random.value;
                    if (toss < .35f)
                    {
                        bot.consumable = gameManager.ItemManager.GrenadeItemId;
                    }
                    else if (toss < 0.6f)
                    {
                        bot.consumable = gameManager.ItemManager.MolotovItemId;
                    }
                }
                else if (distance > 15f && Random.value < 0.33f && bot.avatarController.HasItem(gameManager.ItemManager.TurretItemId))
                {
                    bot.consumable = gameManager.ItemManager.TurretItemId;
                }
            }
            else if (distance < 15f && distance > 5f)
            {
                if (Random.value < 0.4f)
                {
                    if (bot.avatarController.HasItem(gameManager.ItemManager.MolotovItemId))
                    {
                        bot.consumable = gameManager.ItemManager.MolotovItemId;
                    }
                    else if (bot.avatarController.HasItem(gameManager.ItemManager.BoulderItemId) && Random.value < 0.5f)
                    {
                        bot.consumable = gameManager.ItemManager.BoulderItemId;
                    }
                    else
                    {
                        bot.consumable = gameManager.ItemManager.GrenadeItemId;
                    }
                }
            }
            else if (distance > 15f)
            {
                float toss = Random.value;
                if (toss < 0.03f)
                {
                    if (bot.avatarController.HasItem(gameManager.ItemManager.TurretItemId))
                    {
                        bot.consumable = gameManager.ItemManager.TurretItemId;
                    }
                    else if (bot.avatarController.HasItem(gameManager.ItemManager.ShieldItemId))
                    {
                        bot.consumable = gameManager.ItemManager.ShieldItemId;
                    }
                    else if (bot.avatarController.HasItem(gameManager.ItemManager.BerserkItemId))
                    {
                        bot.consumable = gameManager.ItemManager.BerserkItemId;
                    }
                }
                else if (toss < 0.08f)
                {
                    if (bot.avatarController.HasItem(gameManager.ItemManager.TrapItemId) && Random.value < 0.5f)
                    {
                        bot.consumable = gameManager.ItemManager.TrapItemId;
                    }
                    else
                    {
                        bot.consumable = gameManager.ItemManager.MineItemId;
                    }
                }
            }

            // When the enemy is more than 7 units beyond weapon range, a roll is queued 45% of the
            // time; under 7 units nothing is queued, overriding all of the above.
            if (distance - weaponRange > 7f && Random.value < 0.45f)
            {
                bot.consumable = gameManager.ItemManager.RollItemId;
            }

            if (distance < 7f)
            {
                bot.consumable = -1;
            }

            bot.avatarController.TargetId = bot.targetId;
            bot.avatarController.TargetLocked = enemyCanSeeMe;

            // The bot faces the enemy and sprints only when not firing, farther than 10 units, and
            // with stamina above 0.9 or a sprint already running.
            bot.look = difference.normalized;

            bot.wantSprint = !bot.fire && distance > 10f && (bot.avatarController.stamina > 0.9f || bot.avatarController.IsSprint);
        }

        /// <summary>
        /// Takes overbounce times the part of velocity pointing into the surface away: with normal
        /// (1, 0, 0), velocity (-1, 0, 1) and 1.3, the result is (0.3, 0, 1), moving slightly off
        /// the wall. Results shorter than 0.1 are zeroed.
        /// </summary>
        private void ClipVelocity(ref Vector3 velocity, Vector3 normal, float overbounce)
        {
            float d = Vector3.Dot(velocity, normal) * overbounce;
            Vector3 p = normal * d;
            velocity = velocity - p;

            float b = Vector3.Dot(velocity, normal);
            if (b < 0f)
            {
                velocity += normal * b;
            }

            if (velocity.sqrMagnitude < 0.01f)
            {
                velocity.Set(0f, 0f, 0f);
            }
        }

        /// <summary>
        /// Uniform between 0.30 and 0.80 s.
        /// </summary>
        private float GetReactionTime()
        {
            return 0.55f + Random.Range(-0.25f, 0.25f);
        }

        /// <summary>
        /// Collects waypoints 5 to 55 units from the local avatar, or from (300, 300, 300) without
        /// one, inside the current zone, whose direction from the bot lies about 26 to 53 degrees
        /// off the given direction (dot between 0.6 and 0.9). It stops after 21 candidates and
        /// returns a random one, or the zone center when there are none.
        /// </summary>
        private Vector3 GetFarSpawnPointOnLine(BotController bot, Vector3 direction)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0f);

            Vector3 center = new Vector3();
            float radius = float.MaxValue;


            if (zoneInfo.state != ZoneState.WaitPlayers)
            {
                Vector2 c = zoneInfo.curZone.center;

                center = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);

                radius = zoneInfo.curZone.radius;
            }

            int size = botWayPoints.childCount;
            Vector3 selfPos = bot.avatarController.character.transform.position;

            Vector3 localAvatarPos = new Vector3(300f, 300f, 300f);
            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                localAvatarPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            }

            List<Vector3> spawnPoints = new List<Vector3>(32);

            for (int i = 0; i < size; i++)
            {
                Vector3 pos = botWayPoints.GetChild(i).position;

                Vector3 diff = pos - selfPos;
                diff.Normalize();

                float dist = (pos - localAvatarPos).sqrMagnitude;
                if (dist > (5f * 5f) && dist < (55f * 55f))
                {
                    if ((pos - center).magnitude < radius)
                    {
                        if (Vector3.Dot(diff, direction) > 0.6f && Vector3.Dot(diff, direction) < 0.9f)
                        {
                            spawnPoints.Add(pos);
                        }
                    }
                }

                if (spawnPoints.Count > 20)
                {
                    break;
                }
            }

            if (spawnPoints.Count == 0)
            {
                return center;
            }

            return spawnPoints[Random.Range(0, spawnPoints.Count)];
        }

        private Vector3 GetFarSpawnPointOnThisLine(BotController bot)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0f);

            Vector3 center = new Vector3();
            float radius = float.MaxValue;


            if (zoneInfo.state != ZoneState.WaitPlayers)
            {
                Vector2 c = zoneInfo.curZone.center;

                center = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);

                radius = zoneInfo.curZone.radius;
            }

            int size = botWayPoints.childCount;

            Vector3 remotePos = gameManager.AvatarManager.GetAvatar(bot.targetId).character.transform.position;
            Vector3 diff = (remotePos - bot.navAgent.nextPosition).normalized;

            for (int i = 0; i < size; i++)
            {
                Vector3 pos = botWayPoints.GetChild(i).position - bot.navAgent.nextPosition;
                pos.Normalize();

                float dist = (botWayPoints.GetChild(i).position - remotePos).sqrMagnitude;
                if (dist > (25f * 25f) && dist < (100f * 100))
                {
                    if ((botWayPoints.GetChild(i).position - center).magnitude < radius)
                    {
                        if (Vector3.Dot(pos, diff) > 0.7f)
                        {
                            return botWayPoints.GetChild(i).position;
                        }
                    }
                }
            }

            return center;
        }

        /// <summary>
        /// Seconds to reach the next circle in a straight line at the PlayerVelocity attribute: 60
        /// units outside at speed 6 gives 10 s. Returns 0 inside the circle or before the zone
        /// starts.
        /// </summary>
        private float GetTimeToSafeZone(BotController bot)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0f);
            if (zoneInfo.state != ZoneState.WaitPlayers)
            {
                Vector2 c = zoneInfo.nextZone.center;

                Vector3 center = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);
                float radius = zoneInfo.nextZone.radius;

                Vector3 dif = center - bot.avatarController.character.transform.position;
                float dist = dif.magnitude;

                if (dist <= radius)
                {
                    return 0f;
                }

                float velocity = bot.avatarController.attributes.GetCalculatedValue(AttributeType.PlayerVelocity);

                return (dist - radius) / velocity;
            }

            return 0f;
        }

        /// <summary>
        /// Adds the zone damage for each whole second t = 0, 1, 2 ... below time in which the bot's
        /// current position lies outside the circle that GetZoneInfo predicts for that moment; a
        /// time of 2.5 checks t = 0, 1 and 2.
        /// </summary>
        private float GetExtimatedDamageFromZone(BotController bot, float time)
        {
            float t = 0f;
            float damageAmount = 0f;

            while (t < time)
            {
                ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(t);
                if (zoneInfo.state != ZoneState.WaitPlayers)
                {
                    Vector2 c = zoneInfo.curZone.center;

                    Vector3 center = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);
                    float radius = zoneInfo.curZone.radius;

                    Vector3 dif = center - bot.avatarController.character.transform.position;
                    float dist = dif.magnitude;

                    if (dist > radius)
                    {
                        damageAmount += zoneInfo.damage;
                    }

                    t += 1f;
                }
            }

            return damageAmount;
        }

        /// <summary>
        /// True when pos is inside the circle predicted time seconds ahead, and true before the
        /// zone starts.
        /// </summary>
        private bool IsInSafeZone(Vector3 pos, float time)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(time);
            if (zoneInfo.state == ZoneState.WaitPlayers)
            {
                return true;
            }

            Vector2 c = zoneInfo.curZone.center;

            Vector3 center = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);
            float radius = zoneInfo.curZone.radius;

            Vector3 dif = center - pos;
            float dist = dif.magnitude;

            if (dist > radius)
            {
                return false;
            }

            return true;
        }

        private float GetDistanceToRedZone(BotController bot)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0f);
            if (zoneInfo.state != ZoneState.WaitPlayers)
            {
                if (zoneInfo.state == ZoneState.BlueRedStatic && zoneInfo.remainingTime > 15f)
                {
                    return 0f;
                }

                Vector2 c = zoneInfo.curZone.center;

                Vector3 center = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);

                float radius = zoneInfo.curZone.radius;
                float dangerRadius = zoneInfo.nextZone.radius;

                Vector3 dif = center - bot.avatarController.character.transform.position;
                float normDist = Mathf.Clamp01((dif.magnitude - dangerRadius) / (radius - dangerRadius));

                if (zoneInfo.state == ZoneState.BlueRedDynamic)
                {
                    normDist = Mathf.Clamp01(normDist * 1.5f);
                }

                return normDist;
            }

            return 0f;
        }

        /// <summary>
        /// A candidate must not be in visitedLootPoints, must be at least 15 units from the local
        /// avatar, and must still be inside the circle predicted for the bot's arrival (1.5 ×
        /// distance / agent speed: 20 units at speed 5 looks 6 s ahead). It replaces the best so
        /// far when 0.85 × its bot distance plus its player distance is below the stored score,
        /// which is saved as bot distance plus player distance. With no candidate, the next zone
        /// center is returned and idx stays -1.
        /// </summary>
        private Vector3 GetUnvisitedLootPoint(BotController bot, out int idx)
        {
            int size = botLootPoints.childCount;
            float distance = float.MaxValue;

            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0f);
            Vector3 target = new Vector3(gameManager.MapOffset.x + zoneInfo.nextZone.center.x, gameManager.MapOffset.y, gameManager.MapOffset.z + zoneInfo.nextZone.center.y);
            idx = -1;

            // Without a local avatar the player distance is measured from the bot itself.
            Vector3 localAvatarPos = bot.navAgent.nextPosition;
            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                localAvatarPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            }

            for (int i = 0; i < size; i++)
            {
                if (bot.visitedLootPoints.Contains(i))
                {
                    continue;
                }

                Vector3 possiblePoint = botLootPoints.GetChild(i).position;
                Vector3 dif = possiblePoint - bot.navAgent.nextPosition;
                float safeDist = dif.magnitude;

                Vector3 dif2 = possiblePoint - localAvatarPos;
                float difZero = dif2.magnitude;

                if (difZero < 15f)
                {
                    continue;
                }

                if (safeDist * 0.85f + difZero >= distance)
                {
                    continue;
                }

                if (!IsInSafeZone(possiblePoint, safeDist * 1.5f / bot.navAgent.speed))
                {
                    continue;
                }

                distance = safeDist + difZero;
                target = possiblePoint;
                idx = i;
            }

            return target;
        }

        private Vector3 GetUnstuckPoint(BotController bot)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0f);

            Vector3 center = new Vector3();
            float radius = float.MaxValue;


            if (zoneInfo.state != ZoneState.WaitPlayers)
            {
                Vector2 c = zoneInfo.nextZone.center;

                center = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);

                radius = zoneInfo.nextZone.radius;
            }

            int size = botWayPoints.childCount;
            for (int i = 0; i < size; i++)
            {
                Vector3 pos = botWayPoints.GetChild(i).position - bot.navAgent.nextPosition;
                float distance = pos.sqrMagnitude;
                if (distance > (100f * 100f) && (botWayPoints.GetChild(i).position - center).magnitude < radius)
                {
                    return botWayPoints.GetChild(i).position;
                }
            }

            return center;
        }

        /// <summary>
        /// Returns a random bush point inside the next circle that is more than 25 units from the
        /// local avatar and lies on the side the player is heading (positive dot with its
        /// WishDirection). Without a local avatar the bot's own position and heading are used, and
        /// with no match the next zone center is returned.
        /// </summary>
        private Vector3 GetHidePoint(BotController bot)
        {
            Vector3 pos = bot.avatarController.character.transform.position;
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0f);

            Vector3 center = new Vector3();
            float radius = float.MaxValue;


            if (zoneInfo.state != ZoneState.WaitPlayers)
            {
                Vector2 c = zoneInfo.nextZone.center;

                center = new Vector3(gameManager.MapOffset.x + c.x, gameManager.MapOffset.y, gameManager.MapOffset.z + c.y);

                radius = zoneInfo.nextZone.radius;
            }

            float sqrRadius = radius * radius;

            int size = botBushPoints.Count;

            List<Vector3> binPoints = new List<Vector3>(32);

            Vector3 playerPos = pos;
            Vector3 playerDir = bot.avatarController.WishDirection;

            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                playerPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                playerDir = gameManager.AvatarManager.LocalAvatar.WishDirection;
            }

            for (int i = 0; i < size; i++)
            {
                Vector3 point = botBushPoints[i].transform.position;

                if ((center - point).sqrMagnitude >= sqrRadius)
                {
                    continue;
                }

                Vector3 distToAvatar = point - playerPos;
                if (!(distToAvatar.magnitude > 25f))
                {
                    continue;
                }

                distToAvatar.Normalize();
                if (!(Vector3.Dot(distToAvatar, playerDir) > 0f))
                {
                    continue;
                }

                binPoints.Add(point);
            }

            if (binPoints.Count == 0)
            {
                return center;
            }

            return binPoints[Random.Range(0, binPoints.Count)];
        }
    }
}
