using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.HUD
{
    /// <summary>
    /// Keeps one pool of world-space markers per noise group; the group index is the upper four
    /// bits of the noise type.
    /// </summary>
    internal class NoiseMarkerView
    {
        private struct Marker
        {
            internal GameObject root;
            internal Material material;
        }

        /// <summary>
        /// Prefabs are loaded as Group0 to Group2; noise types whose upper four bits exceed 2 have
        /// no group.
        /// </summary>
        private const byte MarkerGroupCount = 3;

        private readonly GameManager gameManager;
        private readonly GameObject[] noiseMarkerPrefabs;
        private readonly List<Marker>[] markerGroups;

        internal NoiseMarkerView(GameManager gameManager)
        {
            this.gameManager = gameManager;

            // Load marker prefabs.
            this.noiseMarkerPrefabs = new GameObject[MarkerGroupCount];
            for (int i = 0; i < this.noiseMarkerPrefabs.Length; ++i)
            {
                this.noiseMarkerPrefabs[i] = Resources.Load<GameObject>("Prefabs/NoiseMarkers/Group" + i);
            }

            this.markerGroups = new List<Marker>[this.noiseMarkerPrefabs.Length];
            for (int i = 0; i < this.markerGroups.Length; ++i)
            {
                this.markerGroups[i] = new List<Marker>();
            }
        }

        internal void Update()
        {
            for (byte i = 0; i < this.markerGroups.Length; ++i)
            {
                UpdateMarkerGroup(i);
            }
        }

        /// <summary>
        /// Updates a group of markers that match the given type.
        /// </summary>
        private void UpdateMarkerGroup(byte index)
        {
            var markerGroup = markerGroups[index];
            var marker = 0;

            var i = 0;
            for (; marker < markerGroup.Count; ++i)
            {
                // Disable marker if no active noise is available.
                if (i >= this.gameManager.AudibilityManager.noises.Count)
                {
                    // Leftover pooled markers beyond the current noise count are hidden, not
                    // destroyed, so they can be reused.
                    markerGroup[marker].root.SetActive(false);
                    ++marker;
                    continue;
                }

                // Retrieve noise.
                var noise = this.gameManager.AudibilityManager.noises[i];
                // Markers are matched to this group's noises in list order, so a marker is reused
                // for whichever matching noise now comes next.
                var currentMarker = markerGroup[marker];

                // Noise does not match current group.
                if (((byte) noise.type) >> 4 != index)
                {
                    currentMarker.root.SetActive(false);
                    continue;
                }
                currentMarker.root.SetActive(true);

                // Update marker.
                currentMarker.root.transform.position = this.gameManager.AvatarManager.LocalAvatar.character.transform.position;
                currentMarker.root.transform.rotation = Quaternion.Euler(0, noise.angle, 0);

                // Update alpha value
                var alpha = 1 - ((Time.time - noise.endTime) / Settings.Instance.audibilitySettings.noiseMarkerHideTime);
                if (alpha > 1)
                    alpha = 1;

                // Attenuation also follows the arc length mapped into 0..1 between the configured
                // minimum and maximum arc lengths.
                alpha *= Mathf.InverseLerp(Settings.Instance.audibilitySettings.minArcLength, Settings.Instance.audibilitySettings.maxArcLength, noise.arcLength);

                currentMarker.material.SetFloat("_Attenuation", 1 - alpha);

                ++marker;
            }

            // Create marker if necessary.
            for (; i < this.gameManager.AudibilityManager.noises.Count; ++i)
            {
                if ((byte) this.gameManager.AudibilityManager.noises[i].type >> 4 != index)
                    continue;

                var instance = Object.Instantiate(noiseMarkerPrefabs[index]);
                // Accessing material gives this instance its own material copy, so attenuation
                // changes affect only this marker.
                var material = instance.transform.GetChild(0).GetComponent<MeshRenderer>().material;
                material.SetFloat("_Attenuation", 1);
                markerGroup.Add(new Marker { root = instance, material = material });
                instance.SetActive(true);
            }
        }
    }
}
