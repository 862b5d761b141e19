/*
 * Shared state and command wiring for the administration login panels, with each subclass
 * supplying its own credential check through Login. The owning AdministrationViewModel runs
 * LoginCommand and learns which panel is current when a panel's IsActive is set to true. Edits to
 * UserName or Password re-evaluate whether the command is enabled through CanUseLoginCommand,
 * which subclasses may override.
 */
using System;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Cryptography;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Modules.UI.Dialogs.Base;
using GarmeVan.WPF.ViewModels;
using Vanara.Extensions;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration
{
  public abstract class BaseLoginViewModel : GarmeVanWindowViewModelBase, INotifyingViewModel
  {
    protected readonly GarmeVanConfig config;
    protected readonly ICryptography cryptography;
    protected readonly AdministrationViewModel owner;
    protected readonly IRuntime runtime;
    protected readonly IGarmeVanServiceRuntime serviceRuntime;
    protected readonly ISiteRemote siteRemote;
    string userName;
    bool isActive;
    SimpleCommand loginCommand;
    SecureString password;
    readonly LoginStringsViewModel strings;

    /// <summary>
    /// Every service parameter defaults to null and is stored as given; the strings view model is
    /// built from the same environment, localization and options as this one.
    /// </summary>
    public BaseLoginViewModel(GetStringOptions stringOptions, AdministrationViewModel owner, IEnvironment environment = null, ILocalization localization = null, ISiteRemote siteRemote = null, IRuntime runtime = null, ICryptography cryptography = null, GarmeVanConfig config = null, IGarmeVanServiceRuntime serviceRuntime = null) : base(environment, localization, stringOptions)
    {
      this.owner = owner;
      this.cryptography = cryptography;
      this.siteRemote = siteRemote;
      this.runtime = runtime;
      this.config = config;
      this.serviceRuntime = serviceRuntime;
      this.strings = new LoginStringsViewModel(environment, localization, stringOptions);
    }

    public AdministrationViewModel Owner => this.owner;

    public virtual string UserName
    {
      get => this.userName;
      set
      {
        this.userName = value;
        this.OnPropertyChanged(nameof (UserName));
        this.LoginCommand.FireChanged();
      }
    }

    public SimpleCommand LoginCommand
    {
      get
      {
        // The command is created on first read and then reused, so the FireChanged calls in the
        // setters always reach the same instance.
        SimpleCommand loginCommand = this.loginCommand;
        if (loginCommand == null)
          loginCommand = this.loginCommand = new SimpleCommand((Func<object, Task>) (async a => await this.owner.Login()), new Func<object, bool>(this.CanUseLoginCommand));
        return loginCommand;
      }
    }

    bool CanUseLoginCommand(object parameter) => this.CanUseLoginCommand();

    /// <summary>
    /// Virtual so a panel can change the rule: EntraIdLoginViewModel returns true, and
    /// GarmeVanLoginViewModel's fixed user name leaves only the password check.
    /// </summary>
    protected virtual bool CanUseLoginCommand()
    {
      return !string.IsNullOrEmpty(this.UserName) && this.HasEnteredPassword;
    }

    public LoginStringsViewModel Strings => this.strings;

    public virtual bool IsActive
    {
      get => this.isActive;
      set
      {
        this.isActive = value;
        this.OnPropertyChanged(nameof (IsActive));
        this.OnPropertyChanged(nameof (IsNotActive));
        // Only activation is reported to the owner; setting false leaves the owner's
        // ActiveLoginViewModel pointing at this panel until another panel activates.
        if (!this.isActive)
          return;
        this.owner.ActiveLoginViewModel = this;
      }
    }

    public bool IsNotActive => !this.isActive;

    public SecureString Password
    {
      get => this.password;
      set
      {
        this.password = value;
        // HasEnteredPassword and HasEnteredNoPassword are computed from the password, so bindings
        // learn of their change only through these explicit notifications.
        this.OnPropertyChanged("HasEnteredPassword");
        this.OnPropertyChanged("HasEnteredNoPassword");
        this.OnPropertyChanged(nameof (Password));
        this.LoginCommand.FireChanged();
      }
    }

    public bool HasEnteredNoPassword => !this.HasEnteredPassword;

    public bool HasEnteredPassword => this.password != null && this.password.Length > 0;

    public void Reset()
    {
      // Both assignments go through the setters, so notifications and the command re-check fire; a
      // subclass that ignores UserName writes keeps its own name.
      this.Password = (SecureString) null;
      this.UserName = string.Empty;
    }

    public abstract Task<AdministrationRights> Login(CancellationToken cancellationToken);
  }
}
