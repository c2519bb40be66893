/*
 * Two zone kinds, Blue and Red, in the game network namespace.
 */
namespace Client.Network.Game {
    public enum ZoneKind {
        Blue,
        Red
    }
}
