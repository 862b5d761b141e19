/*
 * Payment settings, given as an optional array of currency configurations.
 */
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    public class PaymentConfig
    {
        public CurrencyConfig[]? Currencies
        {
            get;
            set;
        }
    }
}
