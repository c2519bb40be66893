using Client.Lobby;
using Client.Lobby.CharLevel;

namespace Client.Network.Responses.Lobby
{
    /// <summary>
    /// A finished quest or chapter also pays out: the goods, both currencies and the level after
    /// the reward.
    /// </summary>
    public class FinishQuestCampaignEntityResp : QuestCampaignEntityResponse
    {
        public VirtualGoodsInfo virtualGoodsInfo;
        public int playersGold;
        public int playersSilver;
        public ProfileLevelInfo profileLevelInfo;
    }
}
