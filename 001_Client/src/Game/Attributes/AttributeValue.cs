using System;

namespace Client.Game.Attributes
{
    /// <summary>
    /// One attribute of an item and its amount, as the item assets serialize it.
    /// </summary>
    [Serializable]
    public struct AttributeValue
    {
        public AttributeType attributeType;
        public float value;
    }
}
