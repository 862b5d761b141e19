/*
 * Role argument for SetDefaultEndpoint, numbered by position: Console 0, Multimedia 1,
 * Communications 2.
 */
namespace GarmeVan.Modules.Audio.PolicyConfig
{
    public enum ERole
    {
        Console,
        Multimedia,
        Communications
    }
}
