/*
 * Inspector asset describing a consumable item: how it is used and animated, what it targets and
 * affects, its timings and cooldown, effect radii and health values, projectile behaviour and
 * stealth cost.
 */
using UnityEngine;

namespace Client.Game.Items
{
    [CreateAssetMenu(fileName = "Consumable", menuName = "Consumable", order = 3)]
    public class ConsumableItemData : ItemData
    {
        public ConsumableAnimationType animationType;
        
        public bool resetWeaponState;
        
        public ConsumableTarget target;
        
        public ConsumableEffect effect;
        
        public ConsumableEffectCondition effectCondition;

        public bool Skill;
        public bool Interruptible;
        public float Time;
        public float DelayAfterUsage;
        public float Cooldown;
        public float ReachDistance;
        public bool ShowProgress;
        public bool IgnoreStun;
        
        /// <summary>
        /// Header only groups the following fields under a caption in the Unity inspector; it
        /// changes neither their names nor how they are serialized.
        /// </summary>
        [Header("Effect settings")]
        public float MinEffectHealth;
        public float EffectHealth;
        public float MaxHealthEffectRadius;
        public float EffectRadius;
        public float EffectDelay;
        public float EffectDuration;
        
        public bool showEnemyDirectionLine;
        
        public AudioClip usageAudioClip;
        
        [Header("Projectile settings")]
        public bool Projectile;
        public bool CheckHit;
        public bool StopOnHit;
        public bool Dash;
        public bool Roll;
        public float ProjectileSpeed;
        public float ProjectileFadeTime;
        
        [Header("Weapon skill settings")]
        public bool useUpperBodyLayer;
        
        [Header("Stealth settings")]
        public float usageStealthPointDecrease;
        public bool usageNoiseInStealthMode;
        
        public bool showExplosionMarker;
    }
}
