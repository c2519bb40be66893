namespace GameClient.UI.MainMenu
{
    /// <summary>
    /// Season tier packs sold in the shop for gold.
    /// </summary>
    static class BattlePassVirtualGoods
    {
        internal sealed class BattlePassVirtualGood
        {
            internal int tierAdd;
            internal int price;
        }

        internal static readonly BattlePassVirtualGood[] VirtualGoods =
        {
            new BattlePassVirtualGood() {tierAdd = 1, price = 10},
            new BattlePassVirtualGood() {tierAdd = 5, price = 40}
        };
    }
}
