/*
 * Stores level definitions in a list where level n sits at index n-1, and answers lookups by level
 * or by accumulated experience. ProfileLevelInfo holds a player's level, experience and the levels
 * whose rewards can be claimed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Lobby.CharLevel
{
    public class LevelsInfo
    {
        private List<LevelInfo> levelsInfo = new List<LevelInfo>();

        public int MaxLevel { get; private set; }

        public void SetLevelInfo(LevelInfo levelInfo)
        {
            if (levelInfo.level < 1)
            {
                throw new ArgumentException("Level can't be lesser than 1");
            }

            // Pads the list with default entries up to the level. For example, setting level 3 on
            // an empty list adds three entries and then overwrites index 2, and skipped levels
            // stay default.
            while (levelsInfo.Count < levelInfo.level)
                levelsInfo.Add(default(LevelInfo));

            levelsInfo[levelInfo.level - 1] = levelInfo;

            if (MaxLevel < levelInfo.level)
                MaxLevel = levelInfo.level;
        }

        public LevelInfo GetLevelInfo(int level)
        {
            // Levels above the stored count log a warning and return default, and levels below 1
            // are clamped to 1.
            if (level > levelsInfo.Count)
            {
                Debug.LogWarning($"Levels info doesn't contains info for level {level}, max level = {MaxLevel}");
                return default(LevelInfo);
            }

            if (level < 1)
            {
                Debug.LogWarning("Attempt to get level info for level < 1, min level is 1");
                level = 1;
            }

            return levelsInfo[level - 1];
        }

        public LevelInfo GetLevelByExp(int exp)
        {
            // Scans from the highest level down and returns the first entry whose requirement is
            // met, which assumes requirements rise with level. With requirements 0, 100 and 250,
            // 180 experience gives level 2. Experience below every requirement gives default.
            for (int i = levelsInfo.Count - 1; i >= 0; i--)
            {
                if (levelsInfo[i].expRequirement <= exp)
                    return levelsInfo[i];
            }

            return default(LevelInfo);
        }

        public void Clear()
        {
            MaxLevel = 0;
            levelsInfo.Clear();
        }
    }

    public struct ProfileLevelInfo
    {
        public int level;
        public int experience;
        public int[] availableLevelRewards;
        public float version;

        public bool IsRewardAvailable(int level)
        {
            if (availableLevelRewards == null)
                return false;
            foreach (int avalabelLevel in availableLevelRewards)
            {
                if (avalabelLevel == level)
                    return true;
            }

            return false;
        }
    }
}
