/*
 * Quest campaign entity states, from InProgress at zero to NotStarted at three.
 */
using System;

namespace Client.Lobby.QuestCampaign
{
    [Serializable]
    public enum EntityStatus
    {
        InProgress,
        Finished,
        Expired,
        NotStarted
    }
}
