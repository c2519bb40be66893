/*
 * Wraps a serialized list of per-character progress records and lets callers look one up by
 * character type. Each record holds card counts, purchase state and card cost.
 */
using System;
using Client.Game;
using Client.Network.Lobby;
using UnityEngine;
using Object = System.Object;

namespace Client.Lobby
{
    public class CharactersInfo
    {
        private _CharactersInfo charactersInfo;
        
        public CharactersInfo(_CharactersInfo info)
        {
            charactersInfo = info;
        }

        /// <summary>
        /// Scans the records in order and returns the first one whose integer type matches, or null
        /// when none does. The data array must be set for the loop to run.
        /// </summary>
        public CharacterInfo GetCharacterInfo(CharacterType type)
        {
            foreach (CharacterInfo info in charactersInfo.data)
            {
                if ((CharacterType) info.type == type)
                    return info;
            }

            return null;
        }
    }
    
    [Serializable]
    public class CharacterInfo
    {
        public int type;
        public int needCards;
        public int cardsCount;
        public bool isBought;
        public CharacterTypeInfo typeInfo;
        public float cardCost;
    }

    [Serializable]
    public struct _CharactersInfo
    {
        public CharacterInfo[] data;
    }
}
