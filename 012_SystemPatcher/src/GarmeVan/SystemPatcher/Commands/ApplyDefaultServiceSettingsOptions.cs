/*
 * Options for a command-line verb that is hidden from help and takes the target service's name as
 * a required -s argument.
 */
using CommandLine;
namespace GarmeVan.SystemPatcher.Commands;
[Verb("applydefaultservicesettings", false, null, HelpText = "Applies default service settings to the GarmeVan service.", Hidden = true)]
public sealed class ApplyDefaultServiceSettingsOptions
{
 private string serviceName;
 [Option('s', Required = true, HelpText = "The name of the service.")]
 public string ServiceName
 {
  get
  {
   return serviceName;
  }
  set
  {
   serviceName = value;
  }
 }
}
