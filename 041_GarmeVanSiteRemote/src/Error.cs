/*
 * Carries an error code and message, settable only within this assembly.
 */
namespace GarmeVan.SiteRemote
{
    public class Error
    {
        public int Code { get; internal set; }
        public string Message { get; internal set; }
    }
}
