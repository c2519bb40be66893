/*
 * Holds per-attribute totals in four dictionaries and works out an attribute's final value on
 * request. Base values and the flat and percent modifiers of items are added in. Smart modifiers
 * are kept as lists and added on top of the computed result. An attribute that was never set reads
 * as 0, so its value is 0 until a base value or absolute modifier is added. Clear resets
 * everything for a rebuild.
 */
using System.Collections.Generic;
using Client.Game.Items;

namespace Client.Game.Attributes
{
    /// <summary>
    /// The attributes of an avatar (or of a consumable in use), built from base values and the
    /// modifiers of its items and skills. An attribute is worked out as
    /// (base + absolute) * (1 + relative / 100) + smart modifiers: base 10, absolute 2 and
    /// relative 50 give 18.
    /// </summary>
    internal class AttributesContainer
    {
        /// <summary>
        /// An attribute type missing from any of these dictionaries counts as 0 through Get.
        /// </summary>
        private readonly Dictionary<AttributeType, float> baseValues = new Dictionary<AttributeType, float>();
        private readonly Dictionary<AttributeType, float> absoluteModifiers = new Dictionary<AttributeType, float>();
        private readonly Dictionary<AttributeType, float> relativeModifiers = new Dictionary<AttributeType, float>();
        private readonly Dictionary<AttributeType, List<SmartModifier>> smartModifiers = new Dictionary<AttributeType, List<SmartModifier>>();

        internal void Clear()
        {
            baseValues.Clear();
            absoluteModifiers.Clear();
            relativeModifiers.Clear();
            smartModifiers.Clear();
        }

        /// <summary>
        /// Repeated calls add up rather than replace the value.
        /// </summary>
        internal void AddBaseAttributeValue(AttributeType attributeType, float value)
        {
            Add(baseValues, attributeType, value);
        }

        internal void RemoveBaseAttributeValue(AttributeType attributeType, float value)
        {
            // Subtracts, so the entry is left at 0 instead of being removed; removing a value
            // never added leaves a negative base.
            Add(baseValues, attributeType, -value);
        }

        /// <summary>
        /// Adds the item's base values and modifiers, each scaled by attributeModifier.
        /// </summary>
        internal void AddModifiers(ItemData item, float attributeModifier)
        {
            // Each value is multiplied before it is added: a value of 4 with attributeModifier 0.5
            // adds 2.
            foreach (AttributeValue attribute in item.baseAttributeValues)
            {
                Add(baseValues, attribute.attributeType, attribute.value * attributeModifier);
            }
            foreach (AttributeValue attribute in item.absoluteModifiers)
            {
                Add(absoluteModifiers, attribute.attributeType, attribute.value * attributeModifier);
            }
            foreach (AttributeValue attribute in item.relativeModifiers)
            {
                Add(relativeModifiers, attribute.attributeType, attribute.value * attributeModifier);
            }
        }

        internal void AddSmartModifier(AttributeType attributeType, SmartModifier modifier)
        {
            List<SmartModifier> modifiers;
            // The list for an attribute type is created on its first smart modifier.
            if (!smartModifiers.TryGetValue(attributeType, out modifiers))
            {
                modifiers = new List<SmartModifier>();
                smartModifiers.Add(attributeType, modifiers);
            }
            modifiers.Add(modifier);
        }

        internal float GetCalculatedValue(AttributeType attributeType)
        {
            // Smart modifier values are added after the relative percent is applied, so they are
            // not scaled by it: 18 plus a smart modifier of 3 gives 21.
            float value = GetCalculatedValueWithoutSmartModifier(attributeType);
            List<SmartModifier> modifiers;
            if (smartModifiers.TryGetValue(attributeType, out modifiers))
            {
                foreach (SmartModifier modifier in modifiers)
                {
                    value += modifier.value;
                }
            }
            return value;
        }

        internal float GetCalculatedValueWithoutSmartModifier(AttributeType attributeType)
        {
            // The relative modifier is a percent: 50 gives a factor of 1.5, and -100 gives 0
            // whatever the base.
            return (Get(baseValues, attributeType) + Get(absoluteModifiers, attributeType)) *
                (1f + Get(relativeModifiers, attributeType) * 0.01f);
        }

        private static void Add(Dictionary<AttributeType, float> values, AttributeType attributeType, float value)
        {
            // A missing key starts from 0, so the first Add simply stores the value.
            values[attributeType] = Get(values, attributeType) + value;
        }

        private static float Get(Dictionary<AttributeType, float> values, AttributeType attributeType)
        {
            float value;
            // On a miss, TryGetValue leaves value at its default of 0, and that is what is
            // returned.
            values.TryGetValue(attributeType, out value);
            return value;
        }
    }
}
