using Client.Lobby.QuestCampaign;

namespace Client.Network.Responses.Lobby
{
    /// <summary>
    /// The player's quest-campaign conditions after a chapter was started or an entity finished.
    /// </summary>
    public class QuestCampaignEntityResponse : Response
    {
        public EntityCollection<ConditionEntity> questConditions;
    }
}
