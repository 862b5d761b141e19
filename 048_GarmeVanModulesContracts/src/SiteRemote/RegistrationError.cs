/*
 * Pairs a numeric error code with its message text. Both are plain settable properties.
 */
namespace GarmeVan.Modules.Contracts.SiteRemote
{
    public class RegistrationError
    {
        int _Code;

        public int Code
        {
            get { return this._Code; }
            set { this._Code = value; }
        }

        string _Message;

        public string Message
        {
            get { return this._Message; }
            set { this._Message = value; }
        }
    }
}
