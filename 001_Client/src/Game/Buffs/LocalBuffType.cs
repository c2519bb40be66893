/*
 * Byte-backed local buff kinds, where Count is 5 including None.
 */
namespace Client.Game.Buffs
{
    public enum LocalBuffType : byte
    {
        None,
        Withdraw,
        Coward,
        Ambush,
        Evolve,
        Count
    }
}
