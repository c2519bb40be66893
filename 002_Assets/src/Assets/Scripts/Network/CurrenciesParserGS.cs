/*
 * Reads the gold and silver currency amounts from GameSparks script data into two read-only
 * properties, using zero when a value is missing.
 */
using GameSparks.Core;

namespace Assets.Scripts.Network
{
    class CurrenciesParserGS
    {
        public CurrenciesParserGS(GSData scriptData)
        {
            SetScriptData(scriptData);
        }

        /// <summary>
        /// Returns this, so an existing parser can be refilled and read in one expression.
        /// </summary>
        public CurrenciesParserGS SetScriptData(GSData scriptData)
        {
            GoldAmount = scriptData.GetInt("goldCurrencyAmount") ?? 0;
            SilverAmount = scriptData.GetInt("silverCurrencyAmount") ?? 0;
            return this;
        }

        public int GoldAmount { get; private set; }

        public int SilverAmount { get; private set; }
    }
}
