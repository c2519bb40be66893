/*
 * Weapon item asset that derives some values lazily from its serialized data. Ammo per clip and
 * armor piercing are computed together from baseAttributeValues on first request, the consumable
 * bullet is looked up in item settings on first access, and a trajectory calculator for
 * bulletTrajectoryType is built on first use; each result is then kept in a private field for
 * later calls.
 */
using Client.Game.Attributes;
using Client.Game.Trajectories;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Items
{
    [CreateAssetMenu(fileName = "Weapon", menuName = "Weapon", order = 3)]
    public class WeaponItemData : ItemData
    {
        public int meleeHitAnimNum;
        public WeaponType weaponType;
        public FireMode fireMode;
        public FinishingAnimWeapon finishingWeaponType;
        
        public float shotImpulseCoef;
        public bool useUpperBodyLayer;
        
        [Header("Stealth settings")]
        public float shotStealthPointDecrease;
        public float reloadStealthPointDecrease;

        [Header("Consumable to launch id. Leave -1 to shoot with default bullets")]
        [SerializeField] int consumableBulletId = -1;
        [Header("For consumable bullets only")]
        [SerializeField] TrajectoryType bulletTrajectoryType = TrajectoryType.Straight;
        [SerializeField] bool crounchOnShooting;

        public bool CrounchOnShooting => crounchOnShooting;
        public int ConsumableBulletId => consumableBulletId;
        /// <summary>
        /// True only when the looked-up id yields a ConsumableItemData; a missing item or a
        /// non-consumable one gives null and so false.
        /// </summary>
        public bool CanShootWithConsumables
        {
            get
            {
                if (consumableBulletCached == false)
                {
                    CacheConsumableBullet();
                }
                return consumableBulletData != null;
            }
        }
        public ConsumableItemData ConsumableBulletData
        {
            get
            {
                if (consumableBulletCached == false)
                {
                    CacheConsumableBullet();
                }
                return consumableBulletData;
            }
        }

        /// <summary>
        /// -1 marks these as not yet computed; CalculateCachedValues fills both at once.
        /// </summary>
        private int ammoInClip = -1;
        private float armorPiercing = -1.0f;
        private TrajectoryCalculator trajectoryCalculator;

        private bool consumableBulletCached = false;
        private ConsumableItemData consumableBulletData;

        public int GetAmmoInClip()
        {
            if (ammoInClip == -1)
            {
                CalculateCachedValues();
            }
            return ammoInClip;
        }

        public float GetArmorPiercing()
        {
            if (armorPiercing == -1.0f)
            {
                CalculateCachedValues();
            }
            return armorPiercing;
        }

        public BulletTrajectory CalculateTrajectory(Vector3 start, Vector3 direction, float maxDistance)
        {
            // TrajectoryCalculator throws NotImplementedException for any type but Straight, so a
            // weapon set to another type fails on its first trajectory request.
            if (trajectoryCalculator == null)
            {
                trajectoryCalculator = new TrajectoryCalculator(bulletTrajectoryType);
            }
            return trajectoryCalculator.GetTrajectory(start, direction, maxDistance);
        }
        
        public BulletTrajectory CalculateTrajectory(Vector3 start, Vector3 target)
        {
            if (trajectoryCalculator == null)
            {
                trajectoryCalculator = new TrajectoryCalculator(bulletTrajectoryType);
            }
            return trajectoryCalculator.GetTrajectory(start, target);
        }

        private void CalculateCachedValues()
        {
            // Multiple WeaponAmmoInClip entries add up, while armor piercing defaults to 1 and the
            // last ArmorPiercing entry wins, read as a percent: 40 becomes 0.4.
            ammoInClip = 0;
            armorPiercing = 1.0f;
            foreach (var attribute in baseAttributeValues)
            {
                if (attribute.attributeType == AttributeType.WeaponAmmoInClip)
                {
                    ammoInClip += (int)attribute.value;
                }
                else if (attribute.attributeType == AttributeType.ArmorPiercing)
                {
                    armorPiercing = attribute.value * 0.01f;
                }
            }
        }
        
        void CacheConsumableBullet()
        {
            // The lookup runs once; changing consumableBulletId afterwards does not change the
            // cached result.
            consumableBulletData = Settings.Instance.itemSettings.GetItem(consumableBulletId) as ConsumableItemData;
            consumableBulletCached = true;
        }
    }
}
