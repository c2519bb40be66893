/*
 * Unlock rule kinds: finishing another entity or reaching a time.
 */
using System;

namespace Client.Lobby.QuestCampaign
{
    [Serializable]
    public enum UnlockConstraintType
    {
        FinishEntity,
        ReachTime
    }
}
