/*
 * Immutable description of a currency handed out over JSON-RPC. It holds the name, the symbol,
 * whether it is the default, and its conversion ratio to the default currency.
 */
namespace GarmeVan.Modules.Payment
{
    public class Currency : JsonRPC.RPCLifeTimeAwareInstance, GarmeVan.Modules.Contracts.Payment.ICurrency
    {
        private readonly string name;
        private readonly string symbol;
        private readonly bool isDefault;
        /// <summary>
        /// Stored as given. Nothing here validates it or ties it to isDefault.
        /// </summary>
        private readonly decimal conversionRatioToDefault;

        /// <summary>
        /// The ratio comes before isDefault in the argument order, unlike the order the fields are
        /// declared in.
        /// </summary>
        public Currency(string name, string symbol, decimal conversionRatioToDefault, bool isDefault)
        {
            this.name = name;
            this.symbol = symbol;
            this.conversionRatioToDefault = conversionRatioToDefault;
            this.isDefault = isDefault;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public string Symbol
        {
            get
            {
                return this.symbol;
            }
        }

        public bool IsDefault
        {
            get
            {
                return this.isDefault;
            }
        }

        public decimal ConversionRatioToDefaultCurrency
        {
            get
            {
                return this.conversionRatioToDefault;
            }
        }

        public override string ToString()
        {
            // Joins Symbol, a resolved string, Name and a second resolved string. The separators
            // come from StringResolver rather than from literals.
            return this.Symbol + StringResolver.GetString(-1889603478) + this.Name + StringResolver.GetString(-1889603485);
        }
    }
}
