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
    private readonly ServiceProcessInstaller spi;
    private readonly System.ServiceProcess.ServiceInstaller si;
    private readonly ServiceActionsInstaller failActions;

    public ServiceInstaller(ServiceBase service, params string[] args)
    {
      InstallContext action = new InstallContext();
      Assembly entryAssembly = Assembly.GetEntryAssembly();
      action.Parameters.Add(au.ly(-1790887226), entryAssembly.Location);
      for (int index = 1; index < args.Length; ++index)
      {
        string[] strArray = args[index].TrimStart('-', '/').Split(new char[] { '=' }, 2);
        string key = strArray[0].ToLowerInvariant();
        string str = strArray.Length > 1 ? strArray[1] : string.Empty;
        action.Parameters.Add(key, str);
      }
      Context = action;
      spi = new ServiceProcessInstaller();
      spi.Account = ServiceAccount.LocalSystem;
      spi.Username = null;
      spi.Password = null;
      Installers.Add(spi);
      si = new System.ServiceProcess.ServiceInstaller();
      si.ServiceName = service.ServiceName;
      si.StartType = ServiceStartMode.Automatic;
      Installers.Add(si);
      failActions = new ServiceActionsInstaller(service.ServiceName);
      failActions.ResetPeriod = 86400U;
      failActions.Actions.Add(new Action(ActionType.Restart, 0));
      failActions.Actions.Add(new Action(ActionType.Restart, 0));
      failActions.Actions.Add(new Action(ActionType.Restart, 0));
      Installers.Add((Installer) failActions);
    }

    internal static int Install(ServiceBase service, string[] args)
    {
      try
      {
        using (ServiceInstaller serviceInstaller = new ServiceInstaller(service, args))
        {
          Hashtable savedState = new Hashtable();
          serviceInstaller.Install((IDictionary) savedState);
          serviceInstaller.Commit((IDictionary) savedState);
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
          serviceInstaller.Uninstall((IDictionary) null);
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
      string userName = (string) null;
      string password = (string) null;
      string dependsOn = (string) null;
      foreach (DictionaryEntry parameter in Context.Parameters)
      {
        string key = (string) parameter.Key;
        if (key == null)
          continue;
        if (key == "u" || key == au.ly(-1790887175) || key == au.ly(-1790887185))
          userName = (string) parameter.Value;
        else if (key == "p" || key == au.ly(-1790887411) || key == au.ly(-1790887196) || key == au.ly(-1790887394))
          password = (string) parameter.Value;
        else if (key == au.ly(-1790887369) || key == au.ly(-1790887387))
          dependsOn = (string) parameter.Value;
      }
      if (userName != null)
      {
        if (userName.Equals(au.ly(-1790887336), StringComparison.InvariantCultureIgnoreCase))
          spi.Account = ServiceAccount.LocalService;
        else if (userName.Equals(au.ly(-1790887304), StringComparison.InvariantCultureIgnoreCase))
        {
          spi.Account = ServiceAccount.NetworkService;
        }
        else
        {
          spi.Account = ServiceAccount.User;
          spi.Username = userName;
          spi.Password = password;
        }
      }
      if (!string.IsNullOrEmpty(dependsOn))
        si.ServicesDependedOn = dependsOn.Split(',');
      base.OnBeforeInstall(savedState);
    }

    protected override void OnAfterInstall(IDictionary savedState)
    {
      base.OnAfterInstall(savedState);
      using (ServiceController serviceController = new ServiceController(si.ServiceName))
      {
        serviceController.Start();
        serviceController.Close();
      }
    }

    protected override void OnBeforeUninstall(IDictionary savedState)
    {
      using (ServiceController serviceController = new ServiceController(si.ServiceName))
      {
        if (serviceController.Status != ServiceControllerStatus.Stopped)
        {
          serviceController.Stop();
          serviceController.Refresh();
          if (serviceController.Status == ServiceControllerStatus.Running || serviceController.Status == ServiceControllerStatus.StopPending)
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(3.0));
        }
      }
      base.OnBeforeUninstall(savedState);
    }

    protected override void OnAfterUninstall(IDictionary savedState) => base.OnAfterUninstall(savedState);
  }
}
