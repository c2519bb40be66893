/*
 * Serializable wrapper that holds the array of character level entries as one object.
 */
using Client.Game;
using Client.Lobby;
using Client.MonoBehaviours;
using System;
using UnityEngine;


namespace Client.Network.Lobby
{
    [Serializable]
    public class _LevelsInfoData
    {
        public Client.Lobby.CharLevel.LevelInfo[] levels;
    }
}
