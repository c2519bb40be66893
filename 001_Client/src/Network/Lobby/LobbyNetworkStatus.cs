/*
 * Connection state of the lobby link, stored in one byte.
 */
namespace Client.Network.Lobby {
    public enum LobbyNetworkStatus : byte {
        Disconnected,
        Connected
    }
}
