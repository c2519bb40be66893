/*
 * Unlock rule made up of its type and an untyped object holding its data.
 */
using System;

namespace Client.Lobby.QuestCampaign
{
    public struct UnlockConstraint
    {
        public UnlockConstraintType constraintType;
        public System.Object constraintObj;
    }
}
