/*
 * Drives an item's visuals: it tints the mesh material's glare by rarity and feeds a progress
 * value to the child particle system's material. ResetParticleMaterial caches that particle
 * material, so it or an inspector assignment must come before SetProgress.
 */
using Client.Game.Items;
using UnityEngine;

namespace Client.MonoBehaviours
{
    public sealed class Item : MonoBehaviour
    {
        public VisibleBehaviour visibleBehaviour;
        public Material psMaterial;
        public Material itemMaterial;
        public float defaultParticleColor;

        private void Awake()
        {
            var meshRenderer = GetComponentInChildren<MeshFilter>().GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                // Reading .material gives this renderer its own material instance, so the glare
                // tint touches only this item.
                itemMaterial = meshRenderer.material;
            }
        }
        
        public void ResetParticleMaterial()
        {
            psMaterial = GetComponentInChildren<ParticleSystem>().GetComponent<ParticleSystemRenderer>().material;
            
            // Only the alpha of _Color is kept.
            defaultParticleColor = psMaterial.GetColor("_Color").a;
            
            SetProgress(0f);
        }

        public void SetRarity(Rarity rarity)
        {
            if (rarity == Rarity.Common)
            {
                // Common rarity gets a black glare.
                itemMaterial.SetColor("_GlareColor", Color.black);
            }
            else
            {
                itemMaterial.SetColor("_GlareColor", RarityColor.Get(rarity));
            }
        }

        public void SetProgress(float progress)
        {
            // A progress of 0 is sent as 1, so the shader sees 0 and 1 alike.
            psMaterial.SetFloat("_Progress", progress == 0 ? 1 : progress);
        }
    }
}
