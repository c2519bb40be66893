/*
 * Finishes a quest campaign entity. On success it keeps the base class's quest-condition parsing,
 * then reads virtual goods, the player's gold and silver, and profile level info from the same
 * script data into the response.
 */
using Client.Network.Responses.Lobby;
using GameSparks.Api.Responses;

namespace Assets.Scripts.Network.GSRequests
{
    class FinishQuestCampaignEntity : QuestCampaignEntityRequest<FinishQuestCampaignEntityResp>
    {
        protected override string EventKey { get { return "FinishQuestCampaignEntity";  } }

        protected override void OnResponseSucceed(LogEventResponse gsResp, ref FinishQuestCampaignEntityResp myResp)
        {
            // The base call sets ConditionsUpdated and the quest conditions; without it both would
            // stay unset on success.
            base.OnResponseSucceed(gsResp, ref myResp);
            myResp.virtualGoodsInfo = VirtualGoodsInfoParserGS.GetVirtualGoods(gsResp.ScriptData);
            CurrenciesParserGS currenciesParser = new CurrenciesParserGS(gsResp.ScriptData);
            myResp.playersGold = currenciesParser.GoldAmount;
            myResp.playersSilver = currenciesParser.SilverAmount;

            myResp.profileLevelInfo = new LevelInfoParserGS().GetProfileLevelInfo(gsResp.ScriptData);
        }

        protected override FinishQuestCampaignEntityResp CreateResponse()
        {
            return new FinishQuestCampaignEntityResp();
        }
    }
}
