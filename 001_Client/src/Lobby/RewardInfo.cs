/*
 * Describes a reward as currencies, virtual goods, experience and battle tokens, and presents it
 * as a flat list of cards for display. Cards run currencies first, then goods, then experience if
 * positive, then tokens, and the count and the index-based getters follow that order.
 * CombineWithOther merges another reward into this one.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public class RewardInfo
    {
        [Serializable]
        public struct VirtualGood
        {
            public string name;
            public float quantity;
            public string comment;
        }

        public string reason;
        public VirtualGood[] currencies;
        public VirtualGood[] VGoods;
        public int experience;
        public int battleTokens;

        public int GetCardCount()
        {
            int count = 0;
            // Both arrays must be non-null here, and each entry is one card.
            count += currencies.Length;
            count += VGoods.Length;
            if (experience > 0)
                count++;
            if (battleTokens > 0)
                count++;

            return count;
        }

        /// <summary>
        /// Index walks the same order as GetCardCount: with 2 currencies and 3 goods, index 5 is
        /// "Experience". If experience is zero but tokens are positive, index 5 returns
        /// "BattleToken", matching the card count.
        /// </summary>
        public string GetRewardIconName(int index)
        {
            if (index < currencies.Length)
                return currencies[index].name;

            index -= currencies.Length;
            if (index < VGoods.Length)
                return VGoods[index].name;

            index -= VGoods.Length;

            if (index == 0 && experience > 0)
                return "Experience";

            return "BattleToken";
        }

        public int GetRewardQuantity(int index)
        {
            // Quantities are truncated toward zero, so 2.7 shows as 2.
            if (index < currencies.Length)
                return (int)currencies[index].quantity;

            index -= currencies.Length;
            if (index < VGoods.Length)
                return (int)VGoods[index].quantity;

            index -= VGoods.Length;

            if (index == 0 && experience > 0)
                return experience;

            // Any index past the goods that is not the experience card reads as the battle token
            // count.
            return battleTokens;
        }

        public void CombineWithOther(RewardInfo otherRewardInfo)
        {
            // A null array takes a fresh copy of the other reward's array, so resizing it later
            // here never changes the other reward.
            if (currencies == null)
            {
                currencies = new VirtualGood[otherRewardInfo.currencies.Length];
                Array.Copy(otherRewardInfo.currencies, currencies, currencies.Length);
            }
            else
            {
                foreach (var otherReward in otherRewardInfo.currencies)
                {
                    bool found = false;
                    for (int i = 0; i < currencies.Length; i++)
                    {
                        var currency = currencies[i];
                        if (currency.name == otherReward.name)
                        {
                            // Entries with the same name are summed and this entry's comment is
                            // kept, so Gold 10 merged with Gold 5 and Gems 2 gives Gold 15 and
                            // Gems 2.
                            currencies[i] = new VirtualGood {name = currency.name, quantity = currency.quantity + otherReward.quantity, comment = currency.comment};
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // A name not found here is appended by growing the array by one.
                        Array.Resize(ref currencies, currencies.Length + 1);
                        currencies[currencies.Length - 1] = otherReward;
                    }
                }
            }

            if (VGoods == null)
            {
                VGoods = new VirtualGood[otherRewardInfo.VGoods.Length];
                Array.Copy(otherRewardInfo.VGoods, VGoods, VGoods.Length);
            }
            else
            {
                foreach (var otherReward in otherRewardInfo.VGoods)
                {
                    bool found = false;
                    for (int i = 0; i < VGoods.Length; i++)
                    {
                        var vgood = VGoods[i];
                        if (vgood.name == otherReward.name)
                        {
                            VGoods[i] = new VirtualGood {name = vgood.name, quantity = vgood.quantity + otherReward.quantity, comment = vgood.comment};
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        Array.Resize(ref VGoods, VGoods.Length + 1);
                        VGoods[VGoods.Length - 1] = otherReward;
                    }
                }
            }

            // The other reward's arrays must be non-null, and its experience and tokens simply add
            // on.
            experience += otherRewardInfo.experience;
            battleTokens += otherRewardInfo.battleTokens;
        }
    }
}
