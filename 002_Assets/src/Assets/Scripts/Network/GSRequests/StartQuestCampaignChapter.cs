/*
 * Starts a quest campaign chapter. It sends the shared id attributes under the start event key,
 * and its response is filled only with the quest conditions parsed by the base class.
 */
using Client.Network.Responses.Lobby;

namespace Assets.Scripts.Network.GSRequests
{
    class StartQuestCampaignChapter : QuestCampaignEntityRequest<QuestCampaignEntityResponse>
    {
        protected override string EventKey { get { return RequestKeys.startEventKey; } }

        protected override QuestCampaignEntityResponse CreateResponse()
        {
            return new QuestCampaignEntityResponse();
        }
    }
}
