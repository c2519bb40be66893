/*
 * Lists the animation kinds a consumable use can play, with None as the default zero value.
 */
namespace Client.Game
{
    public enum ConsumableAnimationType
    {
        None,
        Grenade,
        Mine,
        Medkit,
        Rocket,
        Dash,
        Gush,
        Eathquake,
        Berserk,
        Invisibility,
        Turret,
        Boulder,
        Roll,
        Bow,
        DefenceMode,
        Shot
    }
}
