/*
 * Logs an administrator in through the site remote service and falls back to offline user rights
 * when the online lookup fails or grants nothing. Online rights are asked for first. The offline
 * lookup runs only after an empty result or an exception. The outcome and whether it came from the
 * offline path are wrapped in AdministrationRights.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.SiteRemote;
using Vanara.Extensions;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration
{
  /// <exclude />
  public class SiteRemoteLoginViewModel : BaseLoginViewModel
  {
    public SiteRemoteLoginViewModel(GarmeVan.Modules.Contracts.Localization.GetStringOptions stringOptions, AdministrationViewModel owner,
      GarmeVan.Modules.Contracts.Environment.IEnvironment environment = null, GarmeVan.Modules.Contracts.Localization.ILocalization localization = null,
      GarmeVan.Modules.Contracts.SiteRemote.ISiteRemote siteRemote = null, GarmeVan.Common.Contracts.IRuntime runtime = null,
      GarmeVan.Modules.Contracts.Cryptography.ICryptography cryptography = null, GarmeVan.Configuration.GarmeVanConfig config = null,
      GarmeVan.Common.Contracts.Service.IGarmeVanServiceRuntime serviceRuntime = null)
      : base(stringOptions, owner, environment, localization, siteRemote, runtime, cryptography, config, serviceRuntime)
    {
    }

    public override async Task<AdministrationRights> Login(CancellationToken cancellationToken)
    {
      // A null Password gives a null string, which is passed on to both lookups.
      var password = this.Password?.ToInsecureString();
      SiteRemoteUserRights[] userRights = null;
      var isOffline = false;

      try
      {
        userRights = await this.siteRemote.GetUserRights(this.UserName, password);
        // An empty online result is treated like a failure and triggers the offline attempt.
        if (userRights.Length == 0)
        {
          // If the offline lookup throws here, the empty online array is kept and isOffline stays
          // false.
          try
          {
            userRights = await this.siteRemote.GetOfflineUserRightsAsync(this.UserName, password);
            isOffline = true;
          }
          catch (Exception)
          {
          }
        }
      }
      catch (Exception)
      {
        // The online call failed, so offline rights are tried, and the original exception escapes
        // only if that attempt also throws.
        var rethrow = true;
        try
        {
          userRights = await this.siteRemote.GetOfflineUserRightsAsync(this.UserName, password);
          isOffline = true;
          rethrow = false;
        }
        catch (Exception)
        {
        }
        if (rethrow)
        {
          // This rethrows the exception caught by the outer catch, with its stack trace, because
          // the inner one was already handled.
          throw;
        }
      }

      return new AdministrationRights(this.runtime, this.serviceRuntime, userRights, this.UserName, isOffline);
    }
  }
}
