/*
 * Two 64-bit words that together make up one random generator state value.
 */
namespace Client.Game
{
    public struct RNGState
    {
        public ulong s0;

        public ulong s1;
    }
}
