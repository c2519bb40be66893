using Client.Lobby;

namespace Client.Network.Responses.Lobby
{
    /// <summary>
    /// The resources a character brought back, when it had any.
    /// </summary>
    public class ReceiveCharacterResourcesResponse : Response
    {
        public bool hasReward;
        public RewardInfo reward;
    }
}
