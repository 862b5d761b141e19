/*
 * Entry dispatcher for a service executable. Run lowercases the first argument and, on either of
 * two spellings for each command, installs, uninstalls or runs ConsoleMain, passing the whole
 * argument array on. With no arguments or an unrecognised command, the service is handed to
 * ServiceBase.Run and 0 is returned.
 */
using System;
using System.ServiceProcess;

namespace GarmeVan.Common.Services
{
  public abstract class ServiceProgramBase<T> where T : ServiceBase, IService
  {
    protected T service;

    public ServiceProgramBase(T service) => this.service = service;

    public int Run(string[] args)
    {
      if (args.Length != 0)
      {
        string command = args[0].ToLowerInvariant();
        if (command == au.ly(-1790887014) || command == au.ly(-1790887031))
          return ServiceInstaller.Install(service, args);
        if (command == au.ly(-1790886984) || command == au.ly(-1790886999))
          return ServiceInstaller.Uninstall(service, args);
        if (command == au.ly(-1790886950) || command == au.ly(-1790886967))
          return ConsoleMain(args);
      }
      ServiceBase.Run((ServiceBase) service);
      return 0;
    }

    protected abstract int ConsoleMain(string[] args);
  }
}
