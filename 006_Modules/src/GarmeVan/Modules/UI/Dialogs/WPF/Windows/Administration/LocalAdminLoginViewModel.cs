/*
 * Validates a Windows account name and password, and grants Normal rights only when the account
 * belongs to the machine group found by a fixed well-known SID; otherwise the level is Failed. The
 * check runs synchronously and its result is wrapped in a completed task.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Threading;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.User;
using Vanara.Extensions;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration
{
  public class LocalAdminLoginViewModel : BaseLoginViewModel
  {
    public LocalAdminLoginViewModel(GarmeVan.Modules.Contracts.Localization.GetStringOptions stringOptions, AdministrationViewModel owner,
      GarmeVan.Modules.Contracts.Environment.IEnvironment environment = null, GarmeVan.Modules.Contracts.Localization.ILocalization localization = null,
      GarmeVan.Modules.Contracts.SiteRemote.ISiteRemote siteRemote = null, GarmeVan.Common.Contracts.IRuntime runtime = null,
      GarmeVan.Modules.Contracts.Cryptography.ICryptography cryptography = null, GarmeVan.Configuration.GarmeVanConfig config = null,
      GarmeVan.Common.Contracts.Service.IGarmeVanServiceRuntime serviceRuntime = null)
      : base(stringOptions, owner, environment, localization, siteRemote, runtime, cryptography, config, serviceRuntime)
    {
    }

    public override Task<AdministrationRights> Login(
      CancellationToken cancellationToken)
    {
      return Task.FromResult<AdministrationRights>(new AdministrationRights(this.runtime, this.serviceRuntime, this.config, this.IsValidLocalAdminLogin() ? AdministrationRights.GarmeVanLoginLevel.Normal : AdministrationRights.GarmeVanLoginLevel.Failed, this.UserName, false));
    }

    bool IsValidLocalAdminLogin()
    {
      string password = this.Password?.ToInsecureString();
      // A missing password fails without contacting any account store.
      if (password == null)
        return false;
      try
      {
        // The name is parsed into account details that choose the principal context in which the
        // credentials are validated.
        UserInfo userInfo = UserInfo.Parse(this.UserName, true);
        using (PrincipalContext principalContext = userInfo.GetPrincipalContext())
        {
          if (!principalContext.ValidateCredentials(userInfo.UserName, password))
            return false;
          // Group membership is looked up in the local machine context, while the user principal
          // comes from the context that validated the credentials.
          using (PrincipalContext context = new PrincipalContext(ContextType.Machine))
          {
            using (GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, "S-1-5-32-544"))
            {
              using (UserPrincipal userPrincipal = userInfo.GetUserPrincipal(principalContext))
                return userPrincipal.IsMemberOf(groupPrincipal);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception, such as an unparsable name or an unreachable directory, counts as a
        // failed login instead of reaching the caller.
        return false;
      }
    }
  }
}
