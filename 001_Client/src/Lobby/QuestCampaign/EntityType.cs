/*
 * Entity kinds with Undefined at -1, which puts Campaign at 0.
 */
using System;

namespace Client.Lobby.QuestCampaign
{
    [Serializable]
    public enum EntityType
    {
        Undefined = -1,
        Campaign,
        Chapter,
        Quest
    }
}
