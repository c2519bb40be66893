/*
 * Send intervals in seconds: 0.05 gives 20 packets per second and 1.0 gives one.
 */
namespace Client.Network.Game
{
    internal static class GameNetworkConfig
    {
        public const float PacketSendInterval = 0.05f; // 20 Hz
        public const float PacketSlowSendInterval = 1.0f; // 1 Hz.
    }
}
