/*
 * Mutable key and value pair used for each dictionary entry being read or written; the dictionary
 * processor finds Key and Value by name through reflection, so both names and public setters must
 * stay.
 */
namespace Dralevio.Configuration
{
    public class k_ConfigurationDictionaryEntryT<TKey, TValue>
    {
        #region Members

        private TKey mk_Key;
        private TValue mk_Value;

        #endregion

        #region Properties

        public TKey Key
        {
            get { return mk_Key; }
            set { mk_Key = value; }
        }

        public TValue Value
        {
            get { return mk_Value; }
            set { mk_Value = value; }
        }

        #endregion

        #region Constructor

        public k_ConfigurationDictionaryEntryT()
        {
        }

        #endregion
    }
}
