/*
 * Holds the machine and application details sent to the server (MachineInfo) and the server's
 * reply with its web-service host, port and key bytes (MachineInfoResult). It also holds
 * MachineInfoTest, a public helper that lets code outside this assembly build a sample
 * MachineInfo, round-trip it through an ITextSerializer and compare the copies field by field. The
 * helper works through object, so the internal types never appear in its public signatures.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Dralevio.Framework.Serialization;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal sealed class MachineInfo
  {
    /// <summary>
    /// These two OEM values are public fields rather than properties; the JsonProperty attribute
    /// makes Newtonsoft serialize them the same way as the properties.
    /// </summary>
    [JsonProperty(PropertyName = "osOemManufacturer")]
    public string OsOemManufacturer;
    [JsonProperty(PropertyName = "osOemModel")]
    public string OsOemModel;

    public MachineInfo()
    {
    }
    
    [JsonProperty(PropertyName = "ipAddress")]
    public string IpAddress { get; set; }

    [JsonProperty(PropertyName = "clientVersion")]
    public string ClientVersion { get; set; }

    [JsonProperty(PropertyName = "appConfigFile")]
    public string AppConfigFile { get; internal set; }

    [JsonProperty(PropertyName = "appName")]
    public string AppName { get; set; }

    [JsonProperty(PropertyName = "appVersion")]
    public string AppVersion { get; set; }

    [JsonProperty(PropertyName = "appFileName")]
    public string AppFileName { get; set; }

    [JsonProperty(PropertyName = "osVersion")]
    public string OsVersion { get; set; }

    [JsonProperty(PropertyName = "computerName")]
    public string ComputerName { get; set; }

    [JsonProperty(PropertyName = "osCsdVersion")]
    public string OsCsdVersion { get; set; }

    [JsonProperty(PropertyName = "osProductName")]
    public string OsProductName { get; set; }

    [JsonProperty(PropertyName = "osRegisteredOrganisation")]
    public string OsRegisteredOrganisation { get; set; }

    [JsonProperty(PropertyName = "osRegistrationOwner")]
    public string OsRegistrationOwner { get; set; }

    [JsonProperty(PropertyName = "osPath")]
    public string OsPath { get; set; }

    [JsonProperty(PropertyName = "osSystemPath")]
    public string OsSystemPath { get; set; }

    [JsonProperty(PropertyName = "osArchitecture")]
    public string OsArchitecture { get; set; }

    [JsonProperty(PropertyName = "osProductType")]
    public string OsProductType { get; set; }
  }

  [JsonObject]
  internal class MachineInfoResult : ClientCommandResult
  {
    public MachineInfoResult() { }

    [JsonProperty( PropertyName = "teamAppRoot" )]
    public string? TeamAppRoot { get; set; }

    [JsonProperty( PropertyName = "webServicesPort" )]
    public int WebServicesPort { get; set; }

    [JsonProperty( PropertyName = "webServicesHost" )]
    public string WebServicesHost { get; set; }

    /// <summary>
    /// The key bytes arrive as Base64 text. Newtonsoft can use the internal setter because the
    /// property carries a JsonProperty attribute.
    /// </summary>
    [JsonProperty(PropertyName = "sPuk")]
    public byte[] ServerPubKey { get; internal set; }

    [JsonProperty(PropertyName = "sPuk2")]
    public byte[] ServerPubKeySignature { get; internal set; }
  }
  
  public class MachineInfoTest
  {
    public MachineInfoTest()
    {
    }
    
    /// <summary>
    /// Every member gets a distinct non-null value, so a round trip that drops or swaps any member
    /// makes AreEqual return false.
    /// </summary>
    public object GetTestObject() => new MachineInfo
    {
      AppConfigFile = "sample app config",
      AppFileName = "sample file name",
      AppName = "sample app name",
      AppVersion = "sample app ver",
      ClientVersion = "sample client ver",
      ComputerName = "sample computer name",
      IpAddress = "sample ip address",
      OsArchitecture = "sample os arch",
      OsCsdVersion = "sample os version",
      OsOemManufacturer = "sample man",
      OsOemModel = "sample model",
      OsPath = "sample path",
      OsProductName = "sample prod name",
      OsProductType = "sample prod type",
      OsRegisteredOrganisation = "sample org",
      OsRegistrationOwner = "sample owner",
      OsSystemPath = "sample sys path",
      OsVersion = "sample os ver"
    };

    public string Serialize(ITextSerializer textSerializer, object info)
    {
      Microsoft.Requires.NotNull( textSerializer, nameof( textSerializer ) );
      return textSerializer.Serialize(info);
    }

    /// <summary>
    /// Requires non-empty text and always deserializes to MachineInfo, whatever type was
    /// serialized.
    /// </summary>
    public object Deserialize(ITextSerializer textSerializer, string dataAsStr)
    {
      Microsoft.Requires.NotNull( textSerializer, nameof( textSerializer ) );
      Microsoft.Requires.NotNullOrEmpty( dataAsStr, nameof( dataAsStr ) );
      return textSerializer.Deserialize<MachineInfo>(dataAsStr);
    }

    /// <summary>
    /// Each cast throws InvalidCastException when its argument is not a MachineInfo. String
    /// equality is ordinal and case-sensitive, and two nulls count as equal.
    /// </summary>
    public bool AreEqual(object a, object b)
    {
      Microsoft.Requires.NotNull( a, nameof( a ) );
      Microsoft.Requires.NotNull( b, nameof( b ) ); 
      var m1 = (MachineInfo) a;
      var m2 = (MachineInfo) b;

      // A member added to MachineInfo must also be added here and in GetTestObject, or round-trip
      // checks will not cover it.
      return m1.AppConfigFile              == m2.AppConfigFile
             && m1.AppFileName             == m2.AppFileName
             && m1.AppName                 == m2.AppName
             && m1.AppVersion              == m2.AppVersion
             && m1.ClientVersion           == m2.ClientVersion
             && m1.ComputerName            == m2.ComputerName
             && m1.IpAddress               == m2.IpAddress
             && m1.OsArchitecture          == m2.OsArchitecture
             && m1.OsCsdVersion            == m2.OsCsdVersion
             && m1.OsOemManufacturer       == m2.OsOemManufacturer
             && m1.OsOemModel              == m2.OsOemModel
             && m1.OsPath                  == m2.OsPath
             && m1.OsProductName           == m2.OsProductName
             && m1.OsProductType           == m2.OsProductType
             && m1.OsRegisteredOrganisation== m2.OsRegisteredOrganisation
             && m1.OsRegistrationOwner     == m2.OsRegistrationOwner
             && m1.OsSystemPath            == m2.OsSystemPath
             && m1.OsVersion               == m2.OsVersion;
    }
  }
}
