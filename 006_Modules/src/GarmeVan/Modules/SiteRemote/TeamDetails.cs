using Newtonsoft.Json;

namespace GarmeVan.Modules.SiteRemote
{
  /// <summary>
  /// Details about a team.
  /// </summary>
  internal class TeamDetails
  {
    /// <summary>
    /// Gets or sets the team's ID.
    /// </summary>
    [JsonProperty("id")]
    public int Id
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the team's name.
    /// </summary>
    [JsonProperty("name")]
    public string Name
    {
      get;
      set;
    }
  }
}
