/*
 * Builds a MachineInfo payload that describes the host operating system, the machine and the
 * hosted application for the "MachineInfo" client command, and traces the server's reply. GetData
 * takes OS and directory data from the environment description and application fields from the
 * first GarmeVan application configuration. Registration and OEM values come from local settings.
 * Every optional string goes through PassIfValid, so blank values are sent as null. Failed
 * settings reads are caught and end as null fields, so they do not fail the command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using GarmeVan.Remote.Client;
using GarmeVan.Remote.Client.GarmeVan;

internal sealed class MachineInfoCommand : ClientCommandBase
{
  /// <summary>
  /// Created once in the static constructor under a fixed category name; ProcessResult only writes
  /// to it at trace level.
  /// </summary>
  private static readonly ILogger s_Logger;
  /// <summary>
  /// Version of the executing assembly, read once and sent as ClientVersion in every payload.
  /// </summary>
  private static readonly string s_defaultClientVersion;
  private readonly IEnumerable<k_ApplicationConfiguration> m_ApplicationConfigurations;
  private readonly RSACryptoServiceProvider m_cryptoServiceProvider;
  private readonly IClientRegistration m_ClientRegistration;
  private readonly IEnvironmentDescription m_EnvironmentDescription;
  private readonly ILocalSettings m_ILocalSettings;

  /// <summary>
  /// Only environmentDescription and clientRegistration are checked for null. A null localSettings
  /// makes each read in LoadOemInfo and the registration lookups throw inside its try block, so
  /// those fields end as null; a null applicationConfigurations makes GetData throw at
  /// FirstOrDefault.
  /// </summary>
  public MachineInfoCommand(
    IEnvironmentDescription environmentDescription,
    ILocalSettings localSettings,
    IEnumerable<k_ApplicationConfiguration> applicationConfigurations,
    IClientRegistration clientRegistration)
    : base("MachineInfo", 1)
  {
    Requires.NotNull<IEnvironmentDescription>(environmentDescription, nameof (environmentDescription));
    Requires.NotNull<IClientRegistration>(clientRegistration, nameof (clientRegistration));
    this.m_ClientRegistration = clientRegistration;
    this.m_EnvironmentDescription = environmentDescription;
    this.m_ILocalSettings = localSettings;
    this.m_ApplicationConfigurations = applicationConfigurations;
    this.m_cryptoServiceProvider = new RSACryptoServiceProvider();
    // ImportCspBlob throws a CryptographicException if the resource bytes are not a valid key
    // blob, in which case construction fails.
    this.m_cryptoServiceProvider.ImportCspBlob(LocalizedResources.GetBinaryResource());
  }

  static MachineInfoCommand()
  {
    MachineInfoCommand.s_Logger = LoggerFactory.Default.Create("Longinus.WebSockets.MachineInfoCommand");
    MachineInfoCommand.s_defaultClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
  }

  public override ClientCommandData GetData()
  {
    MachineInfo dataElement = new MachineInfo();
    // Only the first configuration whose runtime type is GarmeVanApplicationConfiguration is
    // considered. If there is none, or its Executable is null, the four App fields stay unset and
    // the rest of the payload is still filled.
    if (this.m_ApplicationConfigurations.FirstOrDefault<object>(a => a is GarmeVanApplicationConfiguration) is GarmeVanApplicationConfiguration applicationConfiguration && applicationConfiguration.Executable != null)
    {
      dataElement.AppName = applicationConfiguration.UniqueName;
      dataElement.AppFileName = applicationConfiguration.Executable;
      dataElement.AppVersion = applicationConfiguration.ExecutableVersion.ToString();
      dataElement.AppConfigFile = applicationConfiguration.DefConfigPath;
    }
    IOperatingSystem operatingSystem = this.m_EnvironmentDescription.OperatingSystem;
    dataElement.OsVersion = operatingSystem.Version.ToString();
    dataElement.ClientVersion = MachineInfoCommand.s_defaultClientVersion;
    dataElement.ComputerName = this.m_EnvironmentDescription.ComputerName;
    dataElement.OsProductName = MachineInfoCommand.PassIfValid(operatingSystem.ProductName);
    dataElement.OsCsdVersion = MachineInfoCommand.PassIfValid(operatingSystem.ServicePack);
    dataElement.OsRegisteredOrganisation = MachineInfoCommand.PassIfValid(this.GetRegisteredOrganization(operatingSystem.Platform));
    dataElement.OsRegistrationOwner = MachineInfoCommand.PassIfValid(this.GetRegisteredOwner(operatingSystem.Platform));
    // The out arguments write straight into the payload's fields; LoadOemInfo always assigns both,
    // possibly to null.
    this.LoadOemInfo(out dataElement.OsOemModel, out dataElement.OsOemManufacturer);
    dataElement.OsPath = this.m_EnvironmentDescription.WindowsDirectory;
    dataElement.OsSystemPath = this.m_EnvironmentDescription.SystemDirectory;
    // Unknown and Undefined architectures leave OsArchitecture unset instead of sending the enum
    // name.
    if (operatingSystem.Architecture != e_ProcessorArchitecture.Unknown && operatingSystem.Architecture != e_ProcessorArchitecture.Undefined)
      dataElement.OsArchitecture = operatingSystem.Architecture.ToString();
    if (operatingSystem.ProductType != e_WindowsProductType.Unknown)
      dataElement.OsProductType = operatingSystem.ProductType.ToString();
    // The payload is the single element of the parameter array, sent under this command's name.
    return new ClientCommandData(this.Name, new object[1]
    {
      dataElement
    });
  }

  public override Type GetResultType() => typeof (MachineInfoResult);

  public override void ProcessResult(ClientCommandResult result)
  {
    // The check comes first so EncodeAsString does not serialize the result when tracing is off.
    if (!MachineInfoCommand.s_Logger.IsTraceEnabled)
      return;
    MachineInfoCommand.s_Logger.Trace("Received command result: {0}", this.EncodeAsString(result));
  }

  /// <summary>
  /// Null, empty and whitespace-only text become null; for example "" and "  " both return null,
  /// while " x " is returned unchanged with its spaces.
  /// </summary>
  private static string PassIfValid(string value) => !string.IsNullOrWhiteSpace(value) ? value : null;

  /// <summary>
  /// Reads manufacturer and model from the SystemInformation key first. It falls back to the
  /// Windows Media Player device properties only when both came back empty; if just one is set,
  /// such as a manufacturer with a blank model, there is no fallback and the model ends as null. An
  /// exception from either read in a block resets both values to empty for that block.
  /// </summary>
  private void LoadOemInfo(out string model, out string manufacturer)
  {
    try
    {
      manufacturer = this.m_ILocalSettings.ReadString("LocalMachine\\SYSTEM\\CurrentControlSet\\Control\\SystemInformation", "SystemManufacturer") ?? string.Empty;
      model = this.m_ILocalSettings.ReadString("LocalMachine\\SYSTEM\\CurrentControlSet\\Control\\SystemInformation", "SystemProductName") ?? string.Empty;
    }
    catch (Exception ex)
    {
      model = string.Empty;
      manufacturer = string.Empty;
    }
    if (string.IsNullOrEmpty(manufacturer) && string.IsNullOrEmpty(model))
    {
      try
      {
        manufacturer = this.m_ILocalSettings.ReadString("LocalMachine\\SOFTWARE\\Clients\\Media\\Windows Media Player Legacy\\namespaceTree\\Properties", "DeviceManufacturer") ?? string.Empty;
        model = this.m_ILocalSettings.ReadString("LocalMachine\\SOFTWARE\\Clients\\Media\\Windows Media Player Legacy\\namespaceTree\\Properties", "DeviceModel") ?? string.Empty;
      }
      catch (Exception ex)
      {
        model = string.Empty;
        manufacturer = string.Empty;
      }
    }
    // Empty results from both sources become null here, matching the other optional fields.
    model = MachineInfoCommand.PassIfValid(model);
    manufacturer = MachineInfoCommand.PassIfValid(manufacturer);
  }

  /// <summary>
  /// Win32NT platforms read the Windows NT CurrentVersion key, all others the Windows
  /// CurrentVersion key. A missing value or any exception yields an empty string, which GetData
  /// turns into null.
  /// </summary>
  private string GetRegisteredOrganization(PlatformID platform)
  {
    try
    {
      string keyPath = platform == PlatformID.Win32NT ? "LocalMachine\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion" : "LocalMachine\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion";
      return this.m_ILocalSettings.ReadString(keyPath, "RegisteredOrganization") ?? string.Empty;
    }
    catch (Exception ex)
    {
      return string.Empty;
    }
  }

  /// <summary>
  /// Same key choice and failure handling as GetRegisteredOrganization, reading RegisteredOwner
  /// instead.
  /// </summary>
  private string GetRegisteredOwner(PlatformID platform)
  {
    try
    {
      string keyPath = platform == PlatformID.Win32NT ? "LocalMachine\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion" : "LocalMachine\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion";
      return this.m_ILocalSettings.ReadString(keyPath, "RegisteredOwner") ?? string.Empty;
    }
    catch (Exception ex)
    {
      return string.Empty;
    }
  }

  /// <summary>
  /// Disposes the base first, then the RSA provider created in the constructor.
  /// </summary>
  public override void Dispose()
  {
    base.Dispose();
    this.m_cryptoServiceProvider.Dispose();
  }
}
