/*
 * When a consumable effect applies: at its end or on a hit.
 */
namespace Client.Game.Items
{
    public enum ConsumableEffectCondition
    {
        End,
        Hit
    }
}
