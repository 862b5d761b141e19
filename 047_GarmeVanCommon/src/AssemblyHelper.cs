/*
 * Hooks the runtime's AssemblyResolve event so that assemblies it cannot find are looked up as
 * .dll files in given folders. A second entry point probes the owner's folder (the entry assembly
 * by default) and the current directory first. A separate call opts the process out of Windows
 * restart after a crash, hang, patch or reboot.
 */
using System;
using System.IO;
using System.Reflection;
using Vanara.PInvoke;

namespace GarmeVan.Common
{
  public class AssemblyHelper
  {
    public static void PreventAutomaticRestartByWindows()
    {
      Kernel32.RegisterApplicationRestart(null, Kernel32.ApplicationRestartFlags.RESTART_NO_CRASH | Kernel32.ApplicationRestartFlags.RESTART_NO_HANG | Kernel32.ApplicationRestartFlags.RESTART_NO_PATCH | Kernel32.ApplicationRestartFlags.RESTART_NO_REBOOT);
    }

    public static void LoadAssembliesFromFolders(params string[] searchFolders)
    {
      AppDomain.CurrentDomain.AssemblyResolve += (o, evt) =>
      {
        string name = new AssemblyName(evt.Name).Name + ".dll";

        foreach(var folder in searchFolders)
        {
          var dllPath = Path.Combine(folder, name);
          if(File.Exists(dllPath))
            return Assembly.LoadFrom(dllPath);
        }

        // Null means no folder had the file, and resolution fails as it would without the handler.
        return null;
      };
    }

    public static void LoadAssembliesFromSameFolder(Assembly owner = null, params string[] additionalSearchFolders)
    {
      owner ??= Assembly.GetEntryAssembly();

      var ownFolder = Path.GetDirectoryName(owner.Location);
      var curFolder = Directory.GetCurrentDirectory();

      AssemblyHelper.LoadAssembliesFromFolders([ownFolder, curFolder, .. additionalSearchFolders]);
    }
  }
}
