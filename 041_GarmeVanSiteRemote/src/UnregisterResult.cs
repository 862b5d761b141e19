namespace GarmeVan.SiteRemote;

/// <summary>
/// Ergebnis einer Deregistrierungsanforderung
/// </summary>
public struct UnregisterResult
{
    /// <summary>
    /// Gibt an ob die Deregistrierung erfolgreich war.
    /// </summary>
    public bool Success { readonly get; internal set; }   

    /// <summary>
    /// Falls Deregistrierung nicht erfolgreich war, enthält diese Eigenschaft den Fehler.
    /// </summary>
    public Error Error { readonly get; internal set; }
}
