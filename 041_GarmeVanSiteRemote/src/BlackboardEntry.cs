using System.Diagnostics;

namespace GarmeVan.SiteRemote;

/// <summary>
/// Enthält einen Eintrag des Blackboard-Services.
/// </summary>
[DebuggerDisplay("BlackboardEntry: {Key} - {Value}")]
public class BlackboardEntry
{
    public string Key;
    public object Value;
}
