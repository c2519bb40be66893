/*
 * Identifies character and weapon attributes by explicit byte codes from 1 to 44. These cover
 * movement, fire rate and spread, damage, ammo and reload, recoil and view kick, and armor and
 * health. Because every member has an explicit value, reordering the members does not change the
 * byte that represents each one.
 */
using System;
using System.Security;

namespace Client.Game.Attributes
{
    [Serializable]
    public enum AttributeType : byte
    {
        /// <summary>
        /// Numbering starts at 1, so a zero byte matches no named attribute.
        /// </summary>
        PlayerVelocity = 1,
        WeaponFireRate = 2,
        WeaponSpread = 3,
        WeaponBulletDamage = 4,
        WeaponBulletsCountPerShot = 5,
        WeaponAmmoInClip = 6,
        WeaponBurstLength = 7,
        WeaponBurstFireRate = 8,
        WeaponReloadDuration = 9,
        WeaponRecoil = 10,
        WeaponRecoilReturn = 11,
        WeaponRecoilMaxError = 12,
        CriticalDamageChance = 13,
        CriticalDamageModifier = 14,
        CameraHeightOffset = 15,
        ArmorAmount = 16,
        ArmorPiercing = 17,
        SoftLockDuration = 18,
        WeaponRange = 19,
        Weight = 20,
        Strength = 21,

        // Additional
        RelativeTakenExplosiveDamageBonus = 22,
        RelativeTakenHealBonus = 23,
        RelativeStealthDamageBonus = 24,
        MaxHealth = 25,
        MaxArmor = 26,
        WeaponPreparationTime = 27,
        WeaponDisarmamentTime = 28,
        DecelerationInReadiness = 29,
        WeaponReadinessDelay = 30,
        Regeneration = 31,
        Protection = 32,
        /// <summary>
        /// Pitch and yaw kick ranges are separate min and max entries, and the reduced-kick
        /// settings and caps follow them.
        /// </summary>
        ViewKickPitchMin = 33,
        ViewKickPitchMax = 34,
        ViewKickYawMin = 35,
        ViewKickYawMax = 36,
        ViewKickCenterSpeed = 37,
        ViewKickReducedKickBullets = 38,
        ViewKickReducedKickPercent = 39,
        ViewKickMaxYaw = 40,
        ViewKickMaxPitch = 41,
        WeaponToShotTime = 42,
        WeaponFromShotTime = 43,
        ReloadAmmoAmount = 44
    }
}
