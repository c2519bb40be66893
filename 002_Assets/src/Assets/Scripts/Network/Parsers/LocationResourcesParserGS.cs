/*
 * Builds per-location anomaly and part resource state from two parallel script-data lists, matched
 * by position. One list holds fixed properties and the other holds the player's private counts.
 * The list index becomes the location id passed to both LocationResourcesInfo setters. If the
 * script data is null or either list is missing, a warning is logged and an empty info is
 * returned.
 */
using System;
using System.Collections.Generic;
using Client.Lobby;
using GameSparks.Core;
using UnityEngine;

namespace Assets.Scripts.Network.Parsers
{
    class LocationResourcesParserGS
    {
        private static class PropsSet
        {
            public static string key = "LocationResourcesProperties";
            public static string anomaliesRestorationRate = "anomaliesRestorationRate";
            public static string partsRestorationRate = "partsRestorationRate";
            public static string maxPartsAmount = "maxPartsAmount";
            public static string maxAnomaliesAmount = "maxAnomaliesAmount";
        }

        private static class PrivateDataSet
        {
            public static string key = "LocationResourcesPrivateData";
            public static string refreshTimeStamp = "refreshTimeStamp";
            public static string partsCount = "partsCount";
            public static string anomaliesCount = "anomaliesCount";
        }

        public LocationResourcesParserGS()
        {
        }

        public LocationResourcesInfo Parse(GSData scriptData)
        {
            LocationResourcesInfo info = new LocationResourcesInfo();
            if (scriptData == null)
            {
                Debug.LogWarning("Script data == null!");
                return info;
            }
            // Private data is checked first, so when both lists are missing only its warning is
            // logged.
            List<GSData> privateDataList = scriptData.GetGSDataList(PrivateDataSet.key);
            if (privateDataList == null)
            {
                Debug.LogWarning("Private data == null!");
                return info;
            }
            List<GSData> propsList = scriptData.GetGSDataList(PropsSet.key);
            if (propsList == null)
            {
                Debug.LogWarning("Props == null!");
                return info;
            }
            // Only indices present in both lists are parsed. For example, 5 property entries and 3
            // private entries give locations 0 to 2 only.
            int amount = Mathf.Min(propsList.Count, privateDataList.Count);
            for (int i = 0; i < amount; i++)
            {
                GSData refreshInfo = propsList[i];
                GSData privateData = privateDataList[i];

                // A null entry at either index skips that location. Its id is left out, and later
                // ids do not shift.
                if (refreshInfo == null || privateData == null)
                    continue;

                int maxResourcesCount;
                int resourcesCount;
                int restorationPerDay;
                {//anomalies
                    // A missing max, count or rate becomes 0, so the location is stored with zero
                    // capacity and no restoration.
                    maxResourcesCount = refreshInfo.GetInt(PropsSet.maxAnomaliesAmount) ?? 0;
                    resourcesCount = privateData.GetInt(PrivateDataSet.anomaliesCount) ?? 0;
                    restorationPerDay = refreshInfo.GetInt(PropsSet.anomaliesRestorationRate) ?? 0;
                    var startDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // The refresh stamp is epoch milliseconds read as a double: 3600000 gives one
                    // hour after the UTC epoch, and a missing stamp gives the epoch itself.
                    var refreshTime = privateData.GetDouble(PrivateDataSet.refreshTimeStamp) ?? 0;
                    var lastRefreshTime = startDateTime + TimeSpan.FromMilliseconds(refreshTime);
                    info.SetAnomaliesInfo(locationId: i, lastQuantity: resourcesCount, maxQuantity: maxResourcesCount,
                        restorationRate: restorationPerDay, refreshTime: lastRefreshTime);
                }
                {//parts

                    // Parts reuse the three locals and read the same refresh timestamp as
                    // anomalies, so both resources share one last-refresh time per location.
                    maxResourcesCount = refreshInfo.GetInt(PropsSet.maxPartsAmount) ?? 0;
                    resourcesCount = privateData.GetInt(PrivateDataSet.partsCount) ?? 0;
                    restorationPerDay = refreshInfo.GetInt(PropsSet.partsRestorationRate) ?? 0;
                    var startDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    var refreshTime = privateData.GetDouble(PrivateDataSet.refreshTimeStamp) ?? 0;
                    var lastRefreshTime = startDateTime + TimeSpan.FromMilliseconds(refreshTime);
                    info.SetPartsInfo(locationId: i, lastQuantity: resourcesCount, maxQuantity: maxResourcesCount,
                        restorationRate: restorationPerDay, refreshTime: lastRefreshTime);
                }
            }
            return info;
        }
    }
}
