/*
 * Compares a recipe's resource amounts with what the local profile owns and totals the gold needed
 * to cover any shortfall. Silver is read from the profile and converted at the inverse of the
 * network's gold conversion cost. Other resources are read from virtual goods info and use their
 * hard-currency cost.
 */
using Client.Network.Lobby;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Lobby.CraftSystem
{
    internal static class CraftResourcesChecker
    {
        public static bool GetHasResources(KeyValuePair<string, int>[] recipeResources, ILobbyNetwork lobbyNetwork,
                                            out KeyValuePair<string, int>[] resourcesToPurchase, out int goldCost)
        {
            goldCost = 0;
            List<KeyValuePair<string, int>> resoursesForPurchase = new List<KeyValuePair<string, int>>();

            // Without network data, every recipe resource is reported for purchase and the result
            // is false, with goldCost left at 0.
            if (lobbyNetwork == null || lobbyNetwork.VirtualGoodsInfo == null || lobbyNetwork.LocalProfile == null)
            {
                resourcesToPurchase = recipeResources;
                return false;
            }

            for (int i = 0; i < recipeResources.Length; ++i)
            {
                KeyValuePair<string, int> resource = recipeResources[i];
                int missingAmount = 0;
                float convertCost = 0;

                if (resource.Key.Equals("Silver"))
                {
                    missingAmount = (int)lobbyNetwork.LocalProfile.silver - resource.Value;
                    convertCost = 1f / lobbyNetwork.GoldConvertationCost;
                }
                else
                {
                    VirtualGoodInfo vGoodInfo = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(resource.Key);
                    missingAmount = vGoodInfo.possessionAmount - resource.Value;
                    convertCost = vGoodInfo.hardCurrencyCost;
                }

                if (missingAmount < 0)
                {
                    resoursesForPurchase.Add(new KeyValuePair<string, int>(resource.Key, -missingAmount));
                    // Each shortfall is rounded up separately: a shortfall of 3 at 0.5 gold each
                    // costs 2.
                    goldCost += Mathf.CeilToInt(-missingAmount * convertCost);
                }
            }

            resourcesToPurchase = resoursesForPurchase.ToArray();

            // True only when nothing is missing.
            return resourcesToPurchase.Length == 0;
        }
    }
}
