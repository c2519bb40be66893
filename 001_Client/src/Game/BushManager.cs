/*
 * Hands a pooled AnimatedBush to each stealth zone that needs one, keeping one BushPool of ten
 * pre-made instances per bush mesh name. AddEffect ignores null zones, zones without
 * enableInvisible, and zones whose UniqueZoneId already has an AnimatedBush. A mesh name with no
 * pool is logged as an error and nothing is spawned.
 */
using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    internal sealed class BushManager
    {
        private readonly Dictionary<string, BushPool> pools;

        internal BushManager()
        {
            // Keys must equal what GetMeshName returns for a zone; any other name makes AddEffect
            // log and return.
            pools = new Dictionary<string, BushPool>{
                {"Bush_v1_1", new BushPool(10, "Bush_v1_1")},
                {"Bush_v1_2", new BushPool(10, "Bush_v1_2")},
                {"Grass_v3-2", new BushPool(10, "Grass_v3-2")}
            };
        }

        internal void AddEffect(StealthAvatarZone stealthAvatarZone)
        {
            if (stealthAvatarZone == null || stealthAvatarZone.enableInvisible == false ||
                AnimatedBush.ExistsWithId(stealthAvatarZone.UniqueZoneId))
                return;

            var meshName = stealthAvatarZone.GetMeshName();

            BushPool pool;
            if (!pools.TryGetValue(meshName, out pool))
            {
                Debug.LogError("Could not find animated bush by name: " + meshName);
                return;
            }

            var animatedBush = pool.Pop();

            animatedBush.Init(stealthAvatarZone, pool);
        }
    }
}
