/*
 * Identity providers that a single sign-on capability can name.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
  public enum SingleSignOnCapabilities
  {
    AzureActiveDirectory,
    MicrosoftAccounts,
  }
}
