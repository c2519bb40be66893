/*
 * Serializable wrapper that holds an array of virtual good entries under the field info.
 */
using System;
using Client.Lobby;
using Random = UnityEngine.Random;
using Client.MonoBehaviours;
using Client.Game;
using Client.Game.Items;


namespace Client.Network.Lobby
{
    [Serializable]
    public class _VirtualGoodsInfo
    {
        public VirtualGoodInfo[] info;
    }
}
