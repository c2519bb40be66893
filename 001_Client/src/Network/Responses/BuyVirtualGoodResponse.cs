using Client.Lobby;

namespace Client.Network.Responses
{
    /// <summary>
    /// What a bought virtual good gave the player.
    /// </summary>
    public class BuyVirtualGoodResponse : Response
    {
        public RewardInfo rewardInfo;
    }
}
