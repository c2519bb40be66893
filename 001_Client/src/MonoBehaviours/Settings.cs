/*
 * Holds the game's tuning values in one scene component. The values are grouped into nested
 * serializable classes and structs that are filled in through the Unity inspector. Awake stores
 * the component in the static Instance, so other code can read values without holding a reference.
 * Some nested types add lookups: items by array index and back, buff colors by type,
 * finishing-animation parameters by killer, weapon and index, customization items, resource
 * sources by name, and per-character settings. Every lookup here only reads the serialized arrays
 * and never writes to them.
 */
using Client.Game;
using Client.Game.Buffs;
using Client.Game.Items;
using System;
using System.Linq;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Range attributes on fields below only shape the inspector slider. Values assigned from code
    /// or already stored in serialized data are not clamped by them.
    /// </summary>
    public class Settings : MonoBehaviour
    {
        public VkSettings vkSettings;
        public CameraSettings cameraSettings;
        public PlayerSettings playerSettings;
        public StealthSettings stealthSettings;
        public FogOfWarSettings fagOfWarSettings;
        public AudibilitySettings audibilitySettings;
        public ItemSettings itemSettings;
        public MapChestLootSettings mapChestLootSettings;
        public DeathCorpsesSettings deathCorpsesSettings;
        public GrenadeSettings grenadeSettings;
        public MineSettings mineSettings;
        public VehicleSettings vehicleSettings;
        public BotSettings botSettings;
        public MapZoneSettings mapZoneSettings;
        public CharactersSettings charactersSettings;
        public RegenerationSettings regenerationSettings;
        public MapAirdropSettings mapAirdropSettings;
        public KneeStateSettings kneeStateSettings;
        public FinishingAnimationParams finishingAnimParams;
        public CharCustomizationItemSettings charCustomizationItems;
        public BuffColorSettings buffColorSettings;
        public ResourcesSourceSettings resourcesSourceSettings;

        /// <summary>
        /// Awake sets this, so it is null until a Settings component has run Awake. If several
        /// exist, the one whose Awake ran last wins.
        /// </summary>
        public static Settings Instance { get; private set; }

        public Vector2 playerHpProgressbarOffset = new Vector2(0f, 120f);
        public Vector2 enemyHpProgressbarOffset = new Vector2(0f, 90f);
        public Vector2 deathMarkerOffset = new Vector2(0f, 120f);

        public int totalPlayerCount = 50;
        public int matchMakingTime = 15;
        public int tutorMatchMakingTime = 5;

        public Vector2 anomalyDropSettings = new Vector2(1f, 50f);
        public Vector2 partDropSettings = new Vector2(1f, 50f);

        [Serializable]
        public class DeathCorpsesSettings
        {
            public float damageRecoilCoef = 1f;

            public float firerateInfluenceCoef = 0.014f;
            public float spreadInfluenceCoef = 0.1f;

            public int maxRagdollsCount = 4;
            public float ragdollLifeTime = 2f;
        }

        [Serializable]
        public class VkSettings
        {
            public int vkAppId;
        }

        [Serializable]
        public class CameraSettings
        {
            [Header("Click to recalculate")]
            public bool configurateFinishing;

            [Header("Character pos offset main menu")]
            public Vector3 matchSearching;
            public Vector3 charCustomization;


            public Vector3 mainCamOffset = new Vector3(0f, 3.96f, -13.2f);

            public float defaultCameraAngle = 42f;

            public float velocityUpFactor = 1f;
            public float velocityDownFactor = 2f;
            public float velocitySidesFactor = 2f;

            public float adjustSpeed = 5f;
            public float readjustSpeed = 1f;
            public float positoinLerpSpeed = 10f;

            public float explosionMaxShakePow = 1f;
            public float explosionMaxShakeDst = 30f;
            public float explosionShakeLength = 0.5f;

            public float binocularModeDelayTime = 3f;
            public float binocularEnableSpeed = 0.3f;
            public float binocularMaxMultiplier = 1.7f;
            public float binocularDisableSpeed = 0.6f;

            public float finishingCamHeightMultiplier = 0.65f;

            [Header("Y angle finishing")]
            public float finishingStartAngleSpeedY = 2f;
            public float finishingEndAngleSpeedY = 2f;
            public float finishingAngleAccelerationY = 2f;

            [Header("X angle finishing")]
            public float finishingStartAngleSpeedX = 2f;
            public float finishingEndAngleSpeedX = 2f;
            public float finishingAngleAccelerationX = 2f;

            [Header("Zoom finishing")]
            public float finishingStartZoomSpeed = 1f;
            public float finishingEndZoomSpeed = 1f;
            public float finishingZoomAcceleration = 3f;

            [Header("Zoom death")]
            public float deathCamSpeed = 1f;
            public float deathCamAcceleration = 1f;
            public float deathCamHeightMultiplier = 2f;
        }

        [Serializable]
        public class PlayerSettings
        {
            public bool useLinearMouseAcceleration;
            public float minLinearMouseAccelerationSpeed;

            public bool showDebugCircles;

            public float impulseMinPower = 30f;
            public float impulseMaxPower = 100f;

            public float turnSpeed = 6f;
            public float autoAimSpeed = 2f;

            public float stealMovementSpeedAdd = -2f;
            public float stealthZoneVelocityApplySpeed = 3f;

            public float transparencyInStealthZone = .5f;

            public float timeForItemPickUp = .5f;
            public float footprintsLifetime = 15f;

            public float camHeightOffsetInVehicle = 10f;

            public int maxWeaponFirerateForSingleAnimationShot = 170;

            public float maxKnifeDistance = 2f;
            public float maxKnifeAngle = 30f;

            [Range(0f, 60f)]
            public float newAutoAimShootAngle = 3.0f;

            [Range(0f, 60f)]
            public float newAutoAimMaxAngle = 30f;

            [Range(0f, 60f)]
            public float newAutoAimMinAngle = 5f;

            [Range(0f, 1f)]
            public float newAutoAimCriticalRadius = 0.15f;

            [Range(0f, 60f)]
            public float newAutoAimShootAngleForKnee = 3.0f;

            [Range(0f, 60f)]
            public float newAutoAimMaxAngleForKnee = 30f;

            [Range(0f, 1000f)]
            public float newAutoAimPower = 70;
            [Range(0f, 1f)]
            public float newAutoAimInsideDensity = 0.3f;
            [Range(0f, 1f)]
            public float newAutoAimOutsideDensity = 0.2f;

            public float newMouseAccelerationDivider = 70;
            [Range(0f, 1f)]
            public float newMouseAccelerationMultiplier = 0.03f;

            public float newMouseAccelerationMin = .2f;
            public float newMouseAccelerationMax = 70f;

            public float linearMouseAccelerationMultiplier = 2f;

            public float staminaDecreaseMultiplier = 0.132f;
            public float staminaIncreaseMultiplier = 0.15f;
            public float minStaminaValueForAllowSprint = 0.25f;
            public float sprintAdd = 0.2f;
        }

        [Serializable]
        public class StealthSettings
        {
            public float maxStealthPoints = 100f;
            public float stealthPointIncreaseSpeed = 100f;
            public float maxAutoAimAngleMultiplierInStealthMode = .5f;
            public float autoAimDensityMultiplierInStealthMode = 0.5f;
            public float decreaseStealthPointsCountByDamage = 100f;
            public float decreaseStealthPointsCountPerSecByMove = 100f;

            public float decreaseStealthPointsCountPerSecByEnemyDirect = 40f;

            public float noiseDistance = 50f;
            public float shockWaveSize = 2.3f;

            public float minDistanceToDetect = 5f;


            public float minRotationDiffForNoise = 7f;
            public float minRandomBushEffectTime = 5f;
            public float maxRandomBushEffectTime = 7f;

            public float stealthEnemyDirectCheckTime = 2f;
            public float maxStealthEnemyDirectCheckDistance = 50f;
        }

        [Serializable]
        public class FogOfWarSettings
        {
            public Color fogColor;
            public bool postblur = true;
            public float upVision = 2f;

            [Range(0f, 80f)]
            public float distance = 11.84f;
            [Range(0f, 8f)]
            public float distanceSmoothSize = 2f;

            [Range(0f, 15f)]
            public float occlusionFactor = 5f;
            [Range(0f, 1f)]
            public float fogClamp = 0.92f;

            public float explorationFogRevealSpeed = 1f;
            public float explorationFogRevealTime = 60;

            public float fogRevealDistance = 5f;

            public float minInvisibleDelayTime = 2f;
            public float maxInvisibleDelayTime = 4f;
        }

        [Serializable]
        public class AudibilitySettings
        {
            public float audiblePlayerSpeed = 2f;
            public float soundTime = 1f;
            public float ghostTime = 1f;
            public float minDistanceBetweenSounds = 1f;
            public float minTimeBetweenSounds = 0.5f;
            public float ghostDisappearTime = 0.2f;
            public float minTimeBetweenGhosts = 1f;


            public float explosionNoiseDistance = 50f;
            public float shotNoiseDistance = 50f;
            public float runNoiseDistance = 20f;

            public float explosionShockWaveSize = 5.5f;
            public float shotShockWaveSize = 3.2f;
            public float runShockWaveSize = 2.3f;
            public float crouchShockWaveSize = 1.4f;

            public float crouchNoiseDistance = 15f;

            [Range(0f, 10f)]
            public float noiseMarkerShowTime = .5f;

            [Range(0f, 30f)]
            public float noiseMarkerVisibleTime = 2f;

            [Range(0f, 10f)]
            public float noiseMarkerHideTime = 2f;

            [Range(0f, 100f)]
            public float runNoiseChance = 10f;

            [Range(0f, 10f)]
            public float runNoiseRecheckTime = .3f;

            [Range(0f, 100f)]
            public float crouchNoiseChance = 10f;

            [Range(0f, 100f)]
            public float crouchNoiseRecheckTime = .3f;

            [Range(5f, 60f)]
            public float minArcLength = 15f;

            [Range(30f, 180f)]
            public float maxArcLength = 90f;
        }

        [Serializable]
        public class ItemSettings
        {
            [Range(0f, 1f)]
            public float pointsAmount;

            /// <summary>
            /// An entry's position in this array is the item id used by GetItem and GetItemId, so
            /// reordering or inserting entries changes the ids of every later item.
            /// </summary>
            public SpawnChanceSettings[] Items;

            /// <summary>
            /// Maps an id straight to an array slot. Any id outside 0..Items.Length-1, such as -1
            /// or Items.Length, yields null instead of throwing.
            /// </summary>
            public ItemData GetItem(int id)
            {
                if (id < 0 || id >= Items.Length)
                {
                    return null;
                }

                return Items[id].data;
            }

            /// <summary>
            /// Reverses GetItem with a linear scan. An entry matches only when its slot, rarity and
            /// name all equal the given data's, and the first match wins, so duplicates resolve to
            /// the lowest index. For example, GetItemId(GetItem(3)) returns 3 unless an earlier
            /// entry has the same slot, rarity and name. It returns -1 when nothing matches.
            /// </summary>
            public int GetItemId(ItemData itemData)
            {
                for (int i = 0; i < Items.Length; i++)
                {
                    // string.Equals here is an ordinal, case-sensitive comparison, so names
                    // differing only in letter case count as different items.
                    if (itemData.slot == Items[i].data.slot
                     && itemData.rarity == Items[i].data.rarity
                     && itemData.name.Equals(Items[i].data.name))
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// Pairs a rarity with a chance in 0..1. Each item entry holds an array of these in
        /// chestDropSettings.
        /// </summary>
        [Serializable]
        public class SpawnInChestChanceSettings
        {
            public Rarity rarity;

            [Range(0f, 1f)]
            public float chance;
        }

        [Serializable]
        public class SpawnChanceSettings
        {
            [Range(0f, 1f)]
            public float chance;

            /// <summary>
            /// HideInInspector only hides this field from the inspector. Being public, it is still
            /// serialized with the rest of the entry.
            /// </summary>
            [HideInInspector]
            public int baseItem;
            
            public ItemData data;

            public SpawnInChestChanceSettings[] chestDropSettings;
        }

        [Serializable]
        public class GrenadeSettings
        {
            public float maxHeight = 5f;
        }

        [Serializable]
        public class MineSettings
        {
            public float activationTime = 2f;
            public float warningRange = 5f;
            public float detonationRange = 2f;
        }

        [Serializable]
        public class VehicleSettings
        {
            public int maxHealth = 3000;
            
            public int recievedCollisionDamage = 10;

            public float crushRadius = 1.69f;
            public float crushDamageFactor = 4f;
            public float crushInterval = 0.1f;
            public float crushMinSpeedSq = 2f;

            public float explosionRadius = 5f;
            public int explosionDamage = 300;
        }
        
        [Serializable]
        public class BotSettings
        {
            [Range(0, 1f)]
            public float botDamageMultiplierMin;
            
            [Range(0, 1f)]
            public float botDamageMultiplierMax = 1f;
        }

        [Serializable]
        public class ZoneStepInfo
        {
            public float radius;                // radius of the zone
            public int damage;
            public float staticTime;
            public float dynamicTime;
        }

        [Serializable]
        public class ZoneSettings
        {
            public float zoneFreezeTime;
            public ZoneStepInfo[] zoneSteps;
        }

        [Serializable]
        public class MapZoneSettings
        {
            public ZoneSettings[] zoneSettings;
        }

        [Serializable]
        public class RegenerationSettings
        {
            public float interval = 5f;
            public float cooldown = 10f;
        }

        /// <summary>
        /// Each AirdropSettings carries its own list of waves plus the shared open, landing and
        /// marker values used by those waves.
        /// </summary>
        [Serializable]
        public class AirdropSettings
        {
            [Range(0f, 120f)]
            public float dropDelay;

            public AirdropWaveSettings[] airdropWaves;

            [Range(0f, 10f)]
            public float height = 6f;

            [Range(1f, 30f)]
            public float landingSpeed = 20f;

            [Range(0.1f, 10f)]
            public float openTime = 5f;

            [Range(0f, 5f)]
            public float openDistance = 2.5f;

            [Range(0f, 5f)]
            public float vehicleCrashDistance = 2.5f;

            [Range(0f, 1f)]
            public float maxMoveSpeedForOpen = 0.4f;

            [Range(0f, 10f)]
            public float openIndicatorTime = 1f;

            [Range(0.05f, 10f)]
            public float openIndicatorLoopDuration = 0.3f;

            [Range(0f, 500f)]
            public float worldMarkerMaxTime = 60f;
        }

        /// <summary>
        /// Wraps an array of AirdropSettings so a single Settings field can hold several airdrop
        /// configurations.
        /// </summary>
        [Serializable]
        public class MapAirdropSettings
        {
            public AirdropSettings[] airdropSettings;
        }

        [Serializable]
        public class AirdropWaveSettings
        {
            [Range(0f, 500f)]
            public float messageDelay;

            [Range(0f, 500f)]
            public float dropDelay;

            public int amount;
        }

        [Serializable]
        public class ChestSettings
        {
            public Rarity rarity;
            [Range(0f, 1f)]
            public float probability;

            [Range(0, 10)]
            public int minAmount;
            [Range(0, 10)]
            public int maxAmount;
        }

        /// <summary>
        /// One loot configuration: a list of per-rarity chest entries plus opening values.
        /// </summary>
        [Serializable]
        public class ChestLootSettings
        {
            [Range(0f, 1f)]
            public float pointAmount;

            public ChestSettings[] chestSettings;

            [Range(0f, 1f)]
            public float badChestAmount = 0.1f;

            [Range(0.1f, 10f)]
            public float openTime = 5f;

            [Range(0f, 5f)]
            public float openDistance = 2.5f;

            [Range(0f, 1f)]
            public float maxMoveSpeedForOpen = 0.4f;
        }

        /// <summary>
        /// Wraps an array of ChestLootSettings so a single Settings field can hold several loot
        /// configurations.
        /// </summary>
        [Serializable]
        public class MapChestLootSettings
        {
            public ChestLootSettings[] chestLootSettings;
        }

        /// <summary>
        /// Being a struct, this is stored by value inside Settings, but its two arrays are
        /// references shared with any copy.
        /// </summary>
        [Serializable]
        public struct BuffColorSettings
        {
            [SerializeField]
            public BuffColorSetting[] buffSettings;

            [SerializeField]
            public LocalBuffColorSetting[] localBuffSettings;
            
            /// <summary>
            /// Scans buffSettings in order and returns the color of the first entry whose buffType
            /// equals type. A null array or no match gives Color.white, which converts to Color32
            /// (255, 255, 255, 255).
            /// </summary>
            public Color32 GetBuffColor(BuffType type)
            {
                if (buffSettings == null)
                {
                    return Color.white;
                }
                
                foreach (BuffColorSetting setting in buffSettings)
                {
                    if (setting.buffType == type)
                    {
                        return setting.color;
                    }
                }

                return Color.white;
            }
            
            /// <summary>
            /// Works the same way as GetBuffColor but over localBuffSettings, with white as the
            /// fallback for a null array or a missing type.
            /// </summary>
            public Color32 GetColor(LocalBuffType type)
            {
                if (localBuffSettings == null)
                {
                    return Color.white;
                }
                
                foreach (LocalBuffColorSetting setting in localBuffSettings)
                {
                    if (setting.buffType == type)
                    {
                        return setting.color;
                    }
                }

                return Color.white;
            }
        }

        /// <summary>
        /// Describes one finishing animation. The private position and rotation are reachable only
        /// through GetStartPosition. rotation is passed to Quaternion.Euler, so it holds Euler
        /// angles in degrees.
        /// </summary>
        [Serializable]
        public struct FinishingAnimParams
        {
            [SerializeField]
            private Vector3 position;
            
            [SerializeField]
            private Vector3 rotation;
            public float animLength;
            public bool collisionEnabled;
            public FinishingAnimWeapon weaponType;
            public bool isUniversal;
            public int index;

            public float cameraAngle;

            [Header("For unique animations")]
            public CharacterType killerType;

            [Header("For universal animations")]
            public float startDistance;

            /// <summary>
            /// Chooses how to place the killer at the start of the animation. Non-universal entries
            /// use a fixed offset in the victim's local space. Universal entries are placed along
            /// the line from the victim toward the killer at startDistance.
            /// </summary>
            public void GetStartPosition(Transform killer, Transform victim, out Vector3 position,
                out Quaternion rotation)
            {
                if (!isUniversal)
                {
                    // TransformPoint turns the stored local offset into world space, applying the
                    // victim's position, rotation and scale.
                    position = victim.TransformPoint(this.position);
                    // The victim's rotation is multiplied first, so the stored Euler offset is
                    // applied in the victim's local frame.
                    rotation = victim.rotation * Quaternion.Euler(this.rotation);
                }
                else
                {
                    // This is the unit vector from the victim toward the killer. If both stand at
                    // the same position it is the zero vector, leaving only the 0.5 forward offset
                    // below.
                    var direction = (killer.transform.position - victim.transform.position).normalized;
                    // For example, with the victim at the origin facing +z, the killer at (10,0,0)
                    // and startDistance 2, direction is (1,0,0) and the result is (2,0,0.5).
                    position = victim.position + victim.forward * 0.5f + direction.normalized * this.startDistance;
                    // Looking along -direction turns the placed killer back toward the victim; in
                    // the example above it faces along -x.
                    rotation = Quaternion.LookRotation(-direction);
                }
            }
        }

        [Serializable]
        public class FinishingAnimationParams
        {
            public FinishingAnimParams[] animParams;

            /// <summary>
            /// Picks parameters for a killer and weapon. Only entries with the same weaponType are
            /// considered; for Unique weapons the entry's killerType must also match. An entry
            /// whose index equals num is returned at once. Otherwise the last matching entry in
            /// array order is returned. For example, with matching entries of index 0 and 1, num 5
            /// gives the index 1 entry. With no match at all, or a null array, it returns a default
            /// struct: all zeros, isUniversal false, index 0.
            /// </summary>
            public FinishingAnimParams GetParams(CharacterType killerType, FinishingAnimWeapon weaponType, int num = 0)
            {
                var defaultParams = new FinishingAnimParams();
                // The remap happens before the scan, so Bandit killers get the SpecialForce unique
                // animations, and entries tagged Bandit are never matched.
                if (killerType == CharacterType.Bandit)
                {
                    killerType = CharacterType.SpecialForce;
                }
                if (animParams == null) return defaultParams;
                
                foreach (FinishingAnimParams p in animParams)
                {
                    if (p.weaponType != weaponType) continue;

                    // Entries for non-Unique weapons match any killer type. Only Unique entries
                    // are tied to a specific killer.
                    if (p.weaponType != FinishingAnimWeapon.Unique || p.killerType == killerType)
                    {
                        if (p.index == num)
                            return p;

                        // Overwritten on every further match, which is why the fallback ends up
                        // being the last matching entry.
                        defaultParams = p;
                    }
                }

                return defaultParams;
            }

            /// <summary>
            /// Returns the universal entry whose index equals the argument. If there is none, it
            /// falls back to array element 0, but only when that element is itself universal;
            /// otherwise it returns a default struct. For example, with [universal index 0,
            /// universal index 1] and index 3, element 0 comes back.
            /// </summary>
            public FinishingAnimParams GetUniversalAnimParams(int index)
            {
                var defaultParams = new FinishingAnimParams();

                for (var i = 0; i < animParams.Length; i++)
                {
                    var p = animParams[i];
                    if (p.isUniversal)
                    {
                        if (index == p.index)
                            return p;

                        // i is the position in the whole array, not among universal entries, so a
                        // universal entry at position 2 can never become the fallback.
                        if (i == 0)
                            defaultParams = p;
                    }
                }

                return defaultParams;
            }
        }

        [Serializable]
        public class CharCustomizationItemSettings
        {
            /// <summary>
            /// Starting with an empty array means Count is 0 and GetItem returns null on a fresh
            /// instance before the inspector fills it.
            /// </summary>
            public Client.Lobby.CharCustomization.ItemData[] items = new Client.Lobby.CharCustomization.ItemData[0];

            public int Count { get { return items.Length; }}

            /// <summary>
            /// Any index outside 0..Count-1 yields null instead of an exception.
            /// </summary>
            public Client.Lobby.CharCustomization.ItemData GetItem(int index)
            {
                if (index < 0 || index >= items.Length) return null;
                else return items[index];
            }
        }

        [Serializable]
        public class ResourcesSourceSettings
        {
            [SerializeField] 
            private ResourceSourceSettings[] resources;

            /// <summary>
            /// Null or empty names return a new empty array. For other names, FirstOrDefault on
            /// this struct array returns default(ResourceSourceSettings) when no resourceName
            /// matches. That default's sources is null, so unknown names also end in an empty array
            /// rather than null.
            /// </summary>
            public ResourceSourceSettings.Source[] GetResourceSources(string name)
            {
                if(string.IsNullOrEmpty(name))
                {
                    return new ResourceSourceSettings.Source[0];
                }

                ResourceSourceSettings settings = resources.FirstOrDefault
                    (resSettings => resSettings.resourceName.Equals(name));
                
                if(settings.sources == null)
                {
                    return new ResourceSourceSettings.Source[0];
                }
                
                // This returns the stored array itself, so a caller that writes into it changes
                // the settings data for everyone.
                return settings.sources;
            }
        }

        [Serializable]
        public struct BuffColorSetting
        {
            public BuffType buffType;
            public Color32 color;
        }

        [Serializable]
        public struct CharactersSettings
        {
            public CharacterTypeSettings[] characters;

            [Serializable]
            public struct CharacterTypeSettings
            {
                public CharacterType characterType;
                public ItemData passiveAbilities;
                public bool comingSoon;
            }
        }

        [Serializable]
        public struct KneeStateSettings
        {
            public int kneeStateMaxHealth;
            public int kneeStateRegenDoT;
            public float kneeStateTime;
            public int deathHealth;
            public float setKneeStateTime;
            public float riseFromKneeTime;
            public float kneeStateMovementSpeed;
            public float finishingSpeedOnDanger;
            public float dangerCheckRadius;
            public float adrenalineBuffTime;
            public float adrenalineBuffAmount;
            public float maxFinishingDistance;
        }

        [Serializable]
        public struct LocalBuffColorSetting
        {
            public LocalBuffType buffType;
            public Color32 color;
        }

        [Serializable]
        public struct ResourceSourceSettings
        {
            public string resourceName;
            public Source[] sources;
            /// <summary>
            /// Unity serializes enum fields as their integer values, here 0 to 3 in declaration
            /// order. Reordering or inserting members would change the meaning of already saved
            /// sources.
            /// </summary>
            public enum Source
            {
                Season1,
                Westpoint,
                Craft,
                Rockport
            }
        }

        /// <summary>
        /// Linear search over charactersSettings.characters, returning the first entry with the
        /// requested type. Unlike the other lookups here it has no fallback and throws when the
        /// type is absent, so every CharacterType a caller asks for must appear in the array.
        /// </summary>
        public CharactersSettings.CharacterTypeSettings GetCharacterSettings(CharacterType characterType)
        {
            for (int i = 0; i < charactersSettings.characters.Length; i++)
            {
                if (charactersSettings.characters[i].characterType == characterType)
                    return charactersSettings.characters[i];
            }

            throw new Exception("Character type " + characterType.ToString() +
                                         " does not found in the character settings");
        }
        
        /// <summary>
        /// No other instance is checked for, so the most recently awakened Settings replaces any
        /// earlier one in Instance.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }
    }
}
