/*
 * Plays a short bush animation in place of a stealth zone's mesh. Init copies the zone's transform
 * and lightmap data onto this object, hides the zone's own mesh, records the zone id in a static
 * list and activates itself. Update counts time until animationTime is reached, then restores the
 * mesh, removes the id, deactivates and returns itself to the pool. ExistsWithId reports whether a
 * zone id is in that list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Client.MonoBehaviours
{
    public sealed class AnimatedBush : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance: Init adds the zone id and the end of Update removes one
        /// occurrence of it.
        /// </summary>
        private static readonly List<int> ActiveAnimatedBush = new List<int>();

        private Renderer bushRenderer;

        public float animationTime;

        private StealthAvatarZone parentStealthAvatarZone;
        private Game.BushPool returnPool;
        private float currentAnimationTime;

        internal static bool ExistsWithId(int id)
        {
            return ActiveAnimatedBush.Contains(id);
        }

        private void Awake()
        {
            bushRenderer = gameObject.GetComponentInChildren<Renderer>();
        }

        internal void Init(StealthAvatarZone stealthAvatarZone, Game.BushPool pool)
        {
            parentStealthAvatarZone = stealthAvatarZone;
            returnPool = pool;
            currentAnimationTime = 0;

            transform.SetPositionAndRotation(stealthAvatarZone.transform.position, stealthAvatarZone.transform.rotation);
            transform.localScale = stealthAvatarZone.transform.lossyScale;

            var meshRenderer = parentStealthAvatarZone.GetComponent<MeshRenderer>();
            // Copying the lightmap index and scale-offset makes the bush lit like the mesh it
            // covers.
            bushRenderer.lightmapIndex = meshRenderer.lightmapIndex;
            bushRenderer.lightmapScaleOffset = meshRenderer.lightmapScaleOffset;

            meshRenderer.enabled = false;
            ActiveAnimatedBush.Add(parentStealthAvatarZone.UniqueZoneId);
            gameObject.SetActive(true);
        }

        private void Update()
        {
            currentAnimationTime += Time.deltaTime;

            // For example, with animationTime 0.5 and frames of 0.2 seconds, the bush is returned
            // on the third frame, at 0.6.
            if (currentAnimationTime >= animationTime)
            {
                var meshRenderer = parentStealthAvatarZone.GetComponent<MeshRenderer>();
                meshRenderer.enabled = true;
                ActiveAnimatedBush.Remove(parentStealthAvatarZone.UniqueZoneId);
                gameObject.SetActive(false);
                returnPool.Push(this);
            }
        }
    }
}
