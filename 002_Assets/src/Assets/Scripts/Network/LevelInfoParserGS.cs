/*
 * Builds a profile level record from script data. When the fields are absent it uses level 1, zero
 * experience and no level rewards.
 */
using System.Collections.Generic;
using Client.Lobby.CharLevel;
using GameSparks.Core;

namespace Assets.Scripts.Network
{
    class LevelInfoParserGS
    {
        public LevelInfoParserGS()
        {
        }

        public ProfileLevelInfo GetProfileLevelInfo(GSData scriptData)
        {
            // A missing reward list becomes an empty array, never null, so callers can iterate it
            // directly.
            List<int> list = scriptData.GetIntList("levelRewards");
            ProfileLevelInfo info = new ProfileLevelInfo
            {
                level = scriptData.GetInt("level") ?? 1,
                experience = scriptData.GetInt("experience") ?? 0,
                availableLevelRewards = list != null
                    ? list.ToArray()
                    : new int[0]
            };
            return info;
        }
    }
}
