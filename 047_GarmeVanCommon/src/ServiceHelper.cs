using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;

namespace GarmeVan.Common
{
  /// <summary>
  /// Hilfsklasse für Dienststeuerung.
  /// </summary>
  static class ServiceHelper
  {
    /// <summary>
    /// Wartet, bis ein Dienst entweder läuft, er in einen Timeout-Bereich gerät oder ein CancellationToken ausgelöst wird.
    /// </summary>
    /// <param name="serviceName">Name des Dienstes.</param>
    /// <param name="statusGetter">Funktion zum Holen des Dienststatus.</param>
    /// <param name="preTimeoutAction">(Optionale) Aktion, die höchstens zweimal aufgerufen wird, wenn der Dienst gestoppt ist.</param>
    /// <param name="actionDelay">Maximale Wartezeit.</param>
    /// <param name="reportServiceState">Dienstzustands-Meldungen.</param>
    /// <param name="cancellationToken">CancellationToken zum Abbrechen der Wartezeit.</param>
    /// <param name="onException">Wird bei Exceptions im preTimeoutAction-Callback aufgerufen, wenn nicht null.</param>
    /// <param name="onStatusChanged">Wird bei Änderungen in ServiceControllerStatus aufgerufen, wenn nicht null.</param>
    /// <returns>True bei Start erfolgreich, sonst false.</returns>
    public static bool Wait(string serviceName, Func<ServiceControllerStatus> statusGetter, Action preTimeoutAction, TimeSpan actionDelay, Action<string> reportServiceState, CancellationToken cancellationToken, Action<Exception> onException = null, Action<string> onStatusChanged = null)
    {
      var stop = Stopwatch.StartNew();
      var preTimeoutCount = 0;
      var nextTimeoutAction = TimeSpan.Zero;
      void Report(string message, string status)
      {
        reportServiceState?.Invoke(message);
        onStatusChanged?.Invoke(status ?? message);
      }

      ServiceControllerStatus? lastStatus = default;
      while (stop.Elapsed < actionDelay && !cancellationToken.IsCancellationRequested)
      {
        var currentStatus = statusGetter();
        if (currentStatus != lastStatus)
        {
          Report($"Earlier Service {serviceName} status = {currentStatus} after {stop.Elapsed}.", $"Service {serviceName} {currentStatus}");
          lastStatus = currentStatus;
        }

        if (currentStatus == ServiceControllerStatus.Running)
        {
          return true;
        }

        // Manche Versionen melden Stopped fälschlich, aber öffnen dann trotzdem GarmeVan; Timeout hilft nicht, manuelles Starten wohl.
        if(preTimeoutAction != null && currentStatus == ServiceControllerStatus.Stopped && stop.Elapsed >= nextTimeoutAction && preTimeoutCount < 2)
        {
          preTimeoutCount++;
          Report($"Service {serviceName} is stopped, running {preTimeoutCount} (pre-)timeout action of two.", null);
          try
          {
            preTimeoutAction();
          }
          catch(Exception e)
          {
            Report($"Service {serviceName} exception happened: {e}.", null);
            onException?.Invoke(e);
          }

          nextTimeoutAction = stop.Elapsed + TimeSpan.FromSeconds(1);
        }

        var sleepTime = actionDelay - stop.Elapsed;
        if(sleepTime <= TimeSpan.Zero)
          break;
        cancellationToken.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(Math.Min(250, sleepTime.TotalMilliseconds)));
      }

      Report($"Earlier Service {serviceName} status = {(cancellationToken.IsCancellationRequested ? "cancelled" : "timeout")} after {stop.Elapsed} with status {lastStatus}.", $"Service {serviceName} {(cancellationToken.IsCancellationRequested ? "cancelled" : "timeout")}");

      return false;
    }
  }
}
