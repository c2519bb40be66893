/*
 * Shop item data: a code, name and description, the contained goods, and gold and silver prices.
 */
#region

using Client.Lobby;

#endregion

namespace Client.Network.Lobby {
    public struct VirtualGood {
        public string code;
        public string name;
        public string description;

        public RewardInfo.VirtualGood[] content;
        public int costGold;
        public int costSilver;
    }
}
