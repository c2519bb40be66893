/*
 * How a consumable is aimed: at oneself, at a point or in a direction.
 */
namespace Client.Game.Items
{
    public enum ConsumableTarget
    {
        Self,
        Point,
        Direction
    }
}
