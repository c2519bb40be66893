/*
 * Byte-backed connection state, from Disconnected at zero to Connected.
 */
namespace Client.Network.Game
{
    public enum GameNetworkStatus : byte
    {
        Disconnected,
        Connecting,
        Connected
    }
}
