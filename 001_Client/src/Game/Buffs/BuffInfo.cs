/*
 * Plain data record for one buff on a character; caster and weaponId start at -1 rather than zero.
 */
namespace Client.Game.Buffs
{
    public class BuffInfo
    {
        public int caster = -1;
        public BuffType buffType;
        public int remainingTicks;
        public float period;
        public float amount;
        public bool isActive;
        public float inactiveTime;
        public int weaponId = -1;
    }
}
