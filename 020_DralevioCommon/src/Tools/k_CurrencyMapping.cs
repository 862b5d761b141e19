using System.Globalization;
using System.Collections;

namespace Dralevio.Common.Tools
{
    /// <summary>
    /// Wird für de Übersetzung zwischen den ISO Währungsbezeichnungen und deren Symbolen benötigt. Es basiert auf den Informationen, die in der
    /// Klasse <see cref="RegionInfo"/> für jede Culture vorhanden sind.
    /// </summary>
    public class k_CurrencyMapping
    {
        #region Members

        private static k_CurrencyMapping mk_Instance = null;            // single instance for whole environment
        private Hashtable mk_CurrencyTable;                                 // Table contains the associated symbols to ISO names

        #endregion
        #region Constructor

        /// <summary>
        /// Private constructor. Use <see cref="GetSymbol"/> to acquire an instance
        /// </summary>
        private k_CurrencyMapping()
        {
            CultureInfo[] cultureInfoList = CultureInfo.GetCultures(CultureTypes.AllCultures);
            mk_CurrencyTable = new Hashtable(cultureInfoList.Length);

            foreach (CultureInfo currentCulture in cultureInfoList)
            {
                try
                {
                    if(currentCulture.IsNeutralCulture)
                        continue;
                    RegionInfo countryInfo = new RegionInfo(currentCulture.LCID);

                    if (!mk_CurrencyTable.ContainsKey(countryInfo.ISOCurrencySymbol) == true)
                        mk_CurrencyTable[countryInfo.ISOCurrencySymbol] = countryInfo.CurrencySymbol;
                }
                catch{}
            }

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns corresponding currency symbol for specified ISO Currency. If currency is not found in internal list, param is returend.
        /// </summary>
        /// <param name="as_ISOCurrency">ISO Currency eg. EUR, USD, GDP</param>
        /// <returns>Symbol corresponding to specified parameter, or just the parameter</returns>
        private string FindSymbol(string as_ISOCurrency)
        {
            if (!mk_CurrencyTable.ContainsKey(as_ISOCurrency))
                return as_ISOCurrency;

            return (string)mk_CurrencyTable[as_ISOCurrency];
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns corresponding currency symbol for specified ISO Currency. If currency is not found in internal list, param is returend.
        /// </summary>
        /// <param name="as_ISOCurrency">ISO Currency eg. EUR, USD, GDP</param>
        /// <returns>Symbol corresponding to specified parameter, or just the parameter</returns>
        public static string GetSymbol(string as_ISOCurrency)
        {
            lock(typeof(k_CurrencyMapping))
            {
                if (mk_Instance == null)
                    mk_Instance = new k_CurrencyMapping();
                return mk_Instance.FindSymbol(as_ISOCurrency);
            }
        }

        #endregion
    }
}
