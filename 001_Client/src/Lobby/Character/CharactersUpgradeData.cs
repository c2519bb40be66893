/*
 * Keeps upgrade data for each character type and counts every change in Version.
 */
using System.Collections.Generic;
using Client.Game;

namespace Client.Lobby.Character
{
    public class CharactersUpgradeData
    {
        private Dictionary<CharacterType, CharacterUpgradeData> upgradeData = new Dictionary<CharacterType, CharacterUpgradeData>();

        /// <summary>
        /// Starts at -1, so after the first SetCharacterData it is 0.
        /// </summary>
        public int Version { get; private set; } = -1;

        public CharacterUpgradeData GetCharacterData(CharacterType charType)
        {
            CharacterUpgradeData unit;
            if (upgradeData.TryGetValue(charType, out unit))
            {
                return unit;
            }

            // A character with no stored data gives null.
            return null;
        }

        public void SetCharacterData(CharacterType charType, CharacterUpgradeData data)
        {
            upgradeData[charType] = data;
            Version++;
        }
    }
}
