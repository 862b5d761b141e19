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
    public override async Task<AdministrationRights> Login(CancellationToken cancellationToken)
    {
      var password = this.Password?.ToInsecureString();
      SiteRemoteUserRights[] userRights = null;
      var isOffline = false;

      try
      {
        userRights = await this.siteRemote.GetUserRights(this.UserName, password);
        if (userRights.Length == 0)
        {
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
          throw;
        }
      }

      return new AdministrationRights(this.runtime, this.serviceRuntime, userRights, this.UserName, isOffline);
    }
  }
}
