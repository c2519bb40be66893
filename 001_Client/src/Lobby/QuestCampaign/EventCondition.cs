/*
 * An event name paired with an integer amount.
 */
namespace Client.Lobby.QuestCampaign
{
    public struct EventCondition
    {
        public string eventName;
        public int amount;
    }
}
