using System;
using System.Collections.Generic;
using Client.Lobby;
using GameSparks.Core;

namespace ClientUnity.VIPStatus
{
    /// <summary>
    /// Reads the VIP configuration and the player's VIP status end time the server sends with the
    /// profile.
    /// </summary>
    static class VIPStatusInfoParserGS
    {
        private const string vipStatusInfoKey = "vipStatusInfo";
        private const string vipStatusEndTimeKey = "vipStatusEndTime";

        /// <summary>
        /// vipStatusInfo holds the reward multipliers and the VIP items with their duration in
        /// minutes; a profile without it leaves the VIP configuration as it was.
        /// </summary>
        public static void InitVIPStatusInfo(GSData scriptData)
        {
            GSData info = scriptData.GetGSData(vipStatusInfoKey);
            if (info == null)
                return;

            List<GSData> itemList = info.GetGSDataList("items");
            VIPStatusItem[] items = new VIPStatusItem[itemList != null ? itemList.Count : 0];
            for (int i = 0; i < items.Length; i++)
                items[i] = new VIPStatusItem(itemList[i].GetString("name"), itemList[i].GetFloat("time") ?? 0);

            VIPStatusInfo.Initialize(info.GetFloat("silverMultiplier") ?? 1, info.GetFloat("experienceMultiplier") ?? 1, items);
        }

        /// <summary>
        /// The server sends milliseconds since the Unix epoch; 0 or a missing value means no VIP
        /// status, which reads as the epoch itself.
        /// </summary>
        public static DateTime GetVIPStatusEndTimeUTC(GSData scriptData)
        {
            long endTime = scriptData.GetLong(vipStatusEndTimeKey) ?? 0;
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(endTime);
        }
    }
}
