using System.Collections.Generic;
using Client.Lobby;
using GameSparks.Core;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// Reads the virtualGoods list the server sends with the profile and with replies that change
    /// the player's goods.
    /// </summary>
    static class VirtualGoodsInfoParserGS
    {
        private const string virtualGoodsKey = "virtualGoods";

        public static VirtualGoodsInfo GetVirtualGoods(GSData scriptData)
        {
            VirtualGoodsInfo info = new VirtualGoodsInfo();
            SetVirtualGoods(ref info, scriptData);
            return info;
        }

        /// <summary>
        /// Replaces the goods the reply lists and keeps the others; a reply without the list
        /// changes nothing.
        /// </summary>
        public static void SetVirtualGoods(ref VirtualGoodsInfo info, GSData scriptData)
        {
            if (info == null)
                info = new VirtualGoodsInfo();

            List<GSData> goods = scriptData.GetGSDataList(virtualGoodsKey);
            if (goods == null)
                return;

            foreach (GSData good in goods)
            {
                List<string> tags = good.GetStringList("tags");
                info.SetVGood(new VirtualGoodInfo
                {
                    name = good.GetString("name"),
                    possessionAmount = good.GetInt("possessionAmount") ?? 0,
                    hardCurrencyCost = good.GetInt("hardCurrencyCost") ?? 0,
                    softCurrencyCost = good.GetInt("softCurrencyCost") ?? 0,
                    tags = tags != null ? tags.ToArray() : new string[0],
                    initialized = true
                });
            }
        }
    }
}
