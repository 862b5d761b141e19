using System;
using System.Linq;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using Vanara.PInvoke;

namespace GarmeVan.Common.Services
{

  /// Installer für korrektes Service-Verhalten bei Fehlern.
  internal sealed class ServiceActionsInstaller : Installer
  {
    private readonly string serviceName;
    private readonly ICollection<GarmeVan.Common.Services.Action> actions;

    /// <param name="serviceName">Name des Dienstes.</param>
    public ServiceActionsInstaller(string serviceName)
    {
      this.serviceName = serviceName;
      ResetPeriod = UInt32.MaxValue;
      RebootMsg = null;
      Command = null;
      actions = new List<GarmeVan.Common.Services.Action>();
    }

    /// <summary>Liste der (maximal drei) Aktionen, die beim Dienstfehler nacheinander erfolgen.</summary>
    public ICollection<GarmeVan.Common.Services.Action> Actions => actions;

    /// <summary>
    /// Gibt die Sekunden ab dem letzten Dienstabsturz an, nach denen der Fehlerzähler zurücksetzt wird.
    /// Die Aktion kehrt also nach Ablauf der Periode zur ersten Aktion zurück.
    /// Ein Wert von UInt32.MaxValue bedeutet, dass der Fehlerzähler nie zurückgesetzt wird.
    /// Standardwert ist UInt32.MaxValue.
    /// </summary>
    public UInt32 ResetPeriod { get; set; }

    /// <summary>
    /// Gibt die Nachricht an, die an alle Benutzer gesendet wird, bevor der Computer nach einem Neustarten-Dienst neu gestartet wird.
    /// Wenn dieses Element NULL ist und die erste, zweite oder nachfolgende Aktion der Startmodus, ist der Start des Dienstes ein erneuter Start.
    /// </summary>
    public string RebootMsg { get; set; }

    /// <summary>
    /// Gibt den auszuführenden Befehl an, wenn der Dienst das erste, zweite oder nachfolgende Mal fehlschlägt und die Aktion ausgeführt wird.  
    /// Wenn die Ausführungsaktion keinen Befehl angibt, wird nichts ausgeführt.
    /// Windows entfernt alle in Anführungszeichen gesetzten Argumente und ignoriert dann den Befehl, wenn die Datei nicht existiert. Windows ignoriert auch nicht ausführbare .exe-Dateien.
    /// </summary>
    public string Command { get; set; }

    /// <summary>
    /// Methode, die nach der Installation aufgerufen wird. Setzt die ausgewählten Fehler-Aktionen für den Dienst.
    /// </summary>
    /// <param name="savedState">IDictionary with the state information to save to the saved state file.</param>
    protected override void OnAfterInstall(System.Collections.IDictionary savedState)
    {
      base.OnAfterInstall(savedState);

      IntPtr ptr = IntPtr.Zero;

      try
      {
        using var hnd = AdvApi32.OpenSCManager(null, null, AdvApi32.ScManagerAccessTypes.SC_MANAGER_ALL_ACCESS);
        if (hnd.IsInvalid)
          throw new Exception("Cannot open service manager.");

        AdvApi32.SC_LOCK l = AdvApi32.LockServiceDatabase(hnd);
        if(l.IsNull)
          throw new Exception("Cannot lock service database.");

        try
        {

        using var svc = AdvApi32.OpenService(hnd, serviceName, AdvApi32.ServiceAccessTypes.SERVICE_ALL_ACCESS);
        if(svc.IsInvalid)
          throw new Exception("Cannot open service.");

        {
          GarmeVan.Common.Services.Action[] acts = Actions.ToArray();
          var data = new int[acts.Length * 2];  // Benötigtes Array zum Eintragen der Aktionen/Sekunden als (A1, S1, A2, S2, A3, S3)

          int i = 0;
          bool rebooting = false;

          foreach(var act in acts)
          {
            data[i] = (int)act.Type;
            data[++i] = act.Delay;

            i++;

            if(act.Type == ActionType.Reboot)
              rebooting = true;
          }

          // Ggf. notwendige Rechte zum Neustart gewähren
          if(rebooting && !NativeWin32.TokenUtils.GrantPrivilege("SeShutdownPrivilege"))
            throw new Exception("Cannot grant needed privilege for reboot after error.");

          ptr = Marshal.AllocHGlobal(acts.Length * 8);
          Marshal.Copy(data, 0, ptr, acts.Length * 2);

          var sfa = new AdvApi32.SERVICE_FAILURE_ACTIONS
          {
            cActions = (uint)acts.Length,
            dwResetPeriod = ResetPeriod,
            lpCommand = Command,
            lpRebootMsg = RebootMsg,
            lpsaActions = ptr
          };

          if(!AdvApi32.ChangeServiceConfig2(svc, AdvApi32.ServiceConfigOption.SERVICE_CONFIG_FAILURE_ACTIONS, ref sfa))
            throw new Exception($"Service actions could not be set.");

        }
        }
        finally
        {
          AdvApi32.UnlockServiceDatabase(l);
        }
      }
      finally
      {
        if(ptr != IntPtr.Zero)
          Marshal.FreeHGlobal(ptr);
      }
    }
  }
}
