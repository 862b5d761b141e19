namespace GarmeVan.SiteRemote;

/// <summary>
/// Gibt den Registrierungstyp an.
/// </summary>
public enum RegistrationInputType
{
    /// <summary>
    /// Benutzername und Passwort.
    /// </summary>
    Normal,

    /// <summary>
    /// Jwt-Toke.
    /// </summary>
    Jwt
}
