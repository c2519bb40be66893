/*
 * Kinds of effect a consumable produces, from damage and healing to deployables.
 */
namespace Client.Game.Items
{
    public enum ConsumableEffect
    {
        Damage,
        Healing,
        Scanning,
        Mine,
        Turret,
        Gush,
        Puddle,
        Drone
    }
}
