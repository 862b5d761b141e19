/*
 * Installs and uninstalls a ServiceBase as a Windows service, driven by command-line arguments.
 * The constructor turns the arguments after the command into InstallContext parameters. It then
 * chains three child installers: the process account (LocalSystem by default), the service
 * registration with automatic start, and a ServiceActionsInstaller holding restart actions.
 * Install and Uninstall each build a disposable instance and return 0 on success, or print the
 * exception message and return -1. OnBeforeInstall reads the parsed parameters to change the
 * account and dependencies before the child installers run, OnAfterInstall starts the service, and
 * OnBeforeUninstall stops it first.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace GarmeVan.Common.Services
{
  [RunInstaller(true)]
  public class ServiceInstaller : Installer, IDisposable
  {
    private readonly ServiceProcessInstaller processInstaller;
    private readonly System.ServiceProcess.ServiceInstaller windowsServiceInstaller;
    private readonly ServiceActionsInstaller failActions;

    public ServiceInstaller(ServiceBase service, params string[] args)
    {
      InstallContext context = new InstallContext();
      Assembly entryAssembly = Assembly.GetEntryAssembly();
      context.Parameters.Add(au.ly(-1790887226), entryAssembly.Location);
      // Index 0 holds the command already matched by ServiceProgramBase.Run, so parsing starts at
      // 1. Leading dashes and slashes are stripped, the key is lowercased, and the split happens
      // at the first '=' only: "--User=a=b" gives key "user" and value "a=b", while "/force" gives
      // "force" with an empty value. Parameters.Add throws on a repeated key, and Install or
      // Uninstall turn that into -1.
      for (int index = 1; index < args.Length; ++index)
      {
        string[] keyAndValue = args[index].TrimStart('-', '/').Split(new char[] { '=' }, 2);
        string key = keyAndValue[0].ToLowerInvariant();
        string value = keyAndValue.Length > 1 ? keyAndValue[1] : string.Empty;
        context.Parameters.Add(key, value);
      }
      Context = context;
      processInstaller = new ServiceProcessInstaller();
      // Default account, which OnBeforeInstall may replace once the user parameters are known.
      processInstaller.Account = ServiceAccount.LocalSystem;
      processInstaller.Username = null;
      processInstaller.Password = null;
      Installers.Add(processInstaller);
      windowsServiceInstaller = new System.ServiceProcess.ServiceInstaller();
      windowsServiceInstaller.ServiceName = service.ServiceName;
      windowsServiceInstaller.StartType = ServiceStartMode.Automatic;
      Installers.Add(windowsServiceInstaller);
      failActions = new ServiceActionsInstaller(service.ServiceName);
      failActions.ResetPeriod = 86400U;
      failActions.Actions.Add(new Action(ActionType.Restart, 0));
      failActions.Actions.Add(new Action(ActionType.Restart, 0));
      failActions.Actions.Add(new Action(ActionType.Restart, 0));
      Installers.Add(failActions);
    }

    internal static int Install(ServiceBase service, string[] args)
    {
      try
      {
        using (ServiceInstaller serviceInstaller = new ServiceInstaller(service, args))
        {
          Hashtable savedState = new Hashtable();
          // Install and Commit share one saved-state table. If Install throws, including when the
          // service fails to start in OnAfterInstall, Commit is skipped and -1 is returned.
          serviceInstaller.Install(savedState);
          serviceInstaller.Commit(savedState);
        }
        return 0;
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
        return -1;
      }
    }

    internal static int Uninstall(ServiceBase service, string[] args)
    {
      try
      {
        using (ServiceInstaller serviceInstaller = new ServiceInstaller(service, args))
          serviceInstaller.Uninstall(null);
        return 0;
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
        return -1;
      }
    }

    protected override void OnBeforeInstall(IDictionary savedState)
    {
      string userName = null;
      string password = null;
      string dependsOn = null;
      foreach (DictionaryEntry parameter in Context.Parameters)
      {
        string key = (string) parameter.Key;
        if (key == null)
          continue;
        // Keys were lowercased during parsing, so only lowercase forms can match here; a key that
        // matches none of the groups is ignored.
        if (key == "u" || key == au.ly(-1790887175) || key == au.ly(-1790887185))
          userName = (string) parameter.Value;
        else if (key == "p" || key == au.ly(-1790887411) || key == au.ly(-1790887196) || key == au.ly(-1790887394))
          password = (string) parameter.Value;
        else if (key == au.ly(-1790887369) || key == au.ly(-1790887387))
          dependsOn = (string) parameter.Value;
      }
      if (userName != null)
      {
        // Two account names, compared case-insensitively, select built-in accounts and ignore any
        // password. Any other name becomes a user account with the given password, which stays
        // null if no password parameter was supplied.
        if (userName.Equals(au.ly(-1790887336), StringComparison.InvariantCultureIgnoreCase))
          processInstaller.Account = ServiceAccount.LocalService;
        else if (userName.Equals(au.ly(-1790887304), StringComparison.InvariantCultureIgnoreCase))
        {
          processInstaller.Account = ServiceAccount.NetworkService;
        }
        else
        {
          processInstaller.Account = ServiceAccount.User;
          processInstaller.Username = userName;
          processInstaller.Password = password;
        }
      }
      if (!string.IsNullOrEmpty(dependsOn))
        windowsServiceInstaller.ServicesDependedOn = dependsOn.Split(',');
      base.OnBeforeInstall(savedState);
    }

    protected override void OnAfterInstall(IDictionary savedState)
    {
      base.OnAfterInstall(savedState);
      using (ServiceController serviceController = new ServiceController(windowsServiceInstaller.ServiceName))
      {
        // The service is started right after installation; a failed start throws back to Install,
        // which returns -1.
        serviceController.Start();
        serviceController.Close();
      }
    }

    protected override void OnBeforeUninstall(IDictionary savedState)
    {
      using (ServiceController serviceController = new ServiceController(windowsServiceInstaller.ServiceName))
      {
        if (serviceController.Status != ServiceControllerStatus.Stopped)
        {
          serviceController.Stop();
          serviceController.Refresh();
          // The wait only happens if the service is still running or stopping after Refresh, and
          // WaitForStatus throws if it has not stopped within three seconds.
          if (serviceController.Status == ServiceControllerStatus.Running || serviceController.Status == ServiceControllerStatus.StopPending)
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(3.0));
        }
      }
      base.OnBeforeUninstall(savedState);
    }

    protected override void OnAfterUninstall(IDictionary savedState) => base.OnAfterUninstall(savedState);
  }
}
