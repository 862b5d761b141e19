/*
 * Holds the outcome of a registration: a success flag and an Error.
 */
namespace GarmeVan.SiteRemote
{
    public struct RegisterResult
    {
        public bool Success { get; internal set; }
        public Error Error { get; internal set; }
    }
}
