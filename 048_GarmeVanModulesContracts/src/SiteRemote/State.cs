/*
 * Describes a state by code and display name. Both are plain settable properties with no
 * validation.
 */
namespace GarmeVan.Modules.Contracts.SiteRemote
{
    public class State
    {
        string _Id;

        /// <summary>
        ///     2-digit state code or 0
        /// </summary>
        public string Id
        {
            get { return this._Id; }
            set { this._Id = value; }
        }

        string _Name;

        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }
    }
}
