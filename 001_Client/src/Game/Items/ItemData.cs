/*
 * Base ScriptableObject for every item kind: attribute arrays, rarity, slot, an optional buff with
 * its amount, period and tick count, plus pickup audio, icon and event types. The Range attributes
 * only bound inspector sliders and don't clamp values set from code.
 */
using Client.Game.Attributes;
using Client.Game.Buffs;
using UnityEngine;

namespace Client.Game.Items
{
    [CreateAssetMenu(fileName = "Item", menuName = "Item", order = 3)]
    public class ItemData : ScriptableObject
    {
        public AttributeValue[] baseAttributeValues;
        public AttributeValue[] relativeModifiers;
        public AttributeValue[] absoluteModifiers;
        
        public Rarity rarity;
        public SlotType slot;
        public BuffType buff;
        
        [Range(0f, 300f)]
        public float buffAmount;

        [Range(0f, 300f)]
        public float buffMaxAmount;
        
        [Range(0f, 5f)]
        public float buffPeriod;
        
        [Range(0, 200)]
        public int buffTicks;
        public AudioClip pickupAudioClip;
        public Sprite iconSprite;
        public GameEventManager.WeaponType gameEventType;
        public SkillEffectType skillEffectType;

        public float damageModifierForStunnedTarget = 1;
    }
}
