/*
 * Fixed table of the five silver packs and their integer prices; the names match the Silver
 * category ids in GooglePurchaseManager.
 */
using System.Runtime.CompilerServices;

namespace Client.MainMenu
{
    /// <summary>
    /// Класс с определениями для магазина
    /// </summary>
    static class SilverVirtualGoods
    {
        internal sealed class SilverVirtualGood
        {
            internal string name;
            internal int price;
        }

        /// <summary>
        /// Ordered from smallest to largest pack, from price 250 up to 10000.
        /// </summary>
        internal static readonly SilverVirtualGood[] VirtualGoods =
        {
            new SilverVirtualGood() {name = "silver_pack_1", price = 250},
            new SilverVirtualGood() {name = "silver_pack_2", price = 500},
            new SilverVirtualGood() {name = "silver_pack_3", price = 1000},
            new SilverVirtualGood() {name = "silver_pack_4", price = 5000},
            new SilverVirtualGood() {name = "silver_pack_5", price = 10000}
        };
    }
}
