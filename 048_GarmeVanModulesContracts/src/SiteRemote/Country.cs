/*
 * Describes a country by code and display name, together with its states, as a settable record.
 */
namespace GarmeVan.Modules.Contracts.SiteRemote
{
    public class Country
    {
        string _Id;

        /// <summary>
        ///     2-digit country code, e.g., 'DE'
        /// </summary>
        public string Id
        {
            get { return this._Id; }
            set { this._Id = value; }
        }

        string _Name;

        /// <summary>
        ///     display name like 'Germany'
        /// </summary>
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }

        /// <summary>
        /// Holds the country's State entries. It stays null until assigned, since no empty array is
        /// created.
        /// </summary>
        State[] _States;

        public State[] States
        {
            get { return this._States; }
            set { this._States = value; }
        }
    }
}
