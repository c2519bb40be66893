/*
 * Shared request for starting or finishing quest campaign entities. Callers set the entity,
 * campaign and chapter ids through chained setters before calling Send. CreateRequest sends those
 * ids as event attributes under the subclass's event key. ConditionsUpdated is cleared before each
 * send and set only when a reply succeeds, so it stays false after a failed reply.
 */
using Client.Network.Responses.Lobby;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Assets.Scripts.Network.GSRequests
{
    abstract class QuestCampaignEntityRequest<T> : CustomGSRequest<T> where T : QuestCampaignEntityResponse
    {
        protected static class RequestKeys
        {
            public const string startEventKey = "StartQuestCampaignChapter";
            public const string finishEventKey = "FinishQuestCampaignEntity";

            public const string entityIdKey = "entityId";
            public const string parentCampaignId = "parentCampaignId";
            public const string parentChapterId = "parentChapterId";
        }

        public bool ConditionsUpdated { get; private set; }

        /// <summary>
        /// The ids persist between sends until they are set again, so one instance can be resent
        /// with the same ids.
        /// </summary>
        private string entityId;
        private string parentCampaignId;
        private string parentChapterId;

        protected abstract string EventKey { get; }

        /// <summary>
        /// Each setter returns this, typed as the base class, so the calls can be chained in any
        /// order before Send.
        /// </summary>
        public QuestCampaignEntityRequest<T> SetEntityId(string entityId)
        {
            this.entityId = entityId;
            return this;
        }

        public QuestCampaignEntityRequest<T> SetParentCampaignId(string parentCampaignId)
        {
            this.parentCampaignId = parentCampaignId;
            return this;
        }

        public QuestCampaignEntityRequest<T> SetParentChapterId(string parentChapterId)
        {
            this.parentChapterId = parentChapterId;
            return this;
        }

        protected override LogEventRequest CreateRequest()
        {
            return new LogEventRequest()
                .SetEventKey(EventKey)
                .SetEventAttribute(RequestKeys.entityIdKey, entityId)
                .SetEventAttribute(RequestKeys.parentCampaignId, parentCampaignId)
                .SetEventAttribute(RequestKeys.parentChapterId, parentChapterId);
        }

        protected override void OnResponseSucceed(LogEventResponse gsResp, ref T myResp)
        {
            // Set on every successful reply, before the conditions are parsed.
            ConditionsUpdated = true;
            myResp.questConditions = QuestCampaignParserGS.GetConditions(gsResp.ScriptData);
        }

        protected override void BeforeRequest()
        {
            base.BeforeRequest();
            ConditionsUpdated = false;
        }
    }
}
