/*
 * Checks, starts and waits for the three GarmeVan Windows services through System.ServiceProcess,
 * reporting progress text and each service that comes up through caller callbacks. All lookups
 * share one lazily fetched, lock-guarded array of controllers for every service on the machine,
 * which Dispose releases and resets. PrepareServices and PrepareGarmeVanServices are the entry
 * points. They retry the timed WaitForGarmeVanServicesRunning up to four times, and each try waits
 * for the services one by one in array order, optionally starting them. Each try's progress is
 * mapped onto one slot of a five-slot bar, and PrepareServices spends the last slot waiting for
 * any start-pending service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;

namespace GarmeVan.Common.Module
{
    public class GarmeVanServiceController : IDisposable
    {
        public const string GarmeVanServiceName = "GarmeVan Service";
        public const string SiteRemoteServiceName = "GarmeVan RemoteClient";
        public const string GarmeVanContentServiceName = "GarmeVan Content Service";

        /// <summary>
        /// Order matters: the waits go through these names in this sequence, so the content service
        /// is waited for, and started, only after the main service, and the remote client comes
        /// last. Progress totals use this array's length, three.
        /// </summary>
        public static readonly string[] GarmeVanServiceNames = new[] { GarmeVanServiceName, GarmeVanContentServiceName, SiteRemoteServiceName };

        public GarmeVanServiceController()
        {
        }

        /// <summary>
        /// Caches controllers for every service on the machine, not just the three above. It is
        /// filled on first use and reset by Dispose, so a service installed after the first fetch
        /// is not found until then.
        /// </summary>
        ServiceController[] controllers = null;
        readonly object fetching = new object();

        ServiceController[] GetControllers()
        {
            // The lock only keeps the first fetch and the reset in Dispose exclusive; the returned
            // controllers are used outside it.
            lock (fetching)
            {
                return controllers ?? (controllers = ServiceController.GetServices());
            }
        }

        /// <summary>
        /// Mutable static shared by all instances; when false, no start action is passed, so
        /// services are only waited for and never started.
        /// </summary>
        static bool EnableAutoStart = true;
        /// <summary>
        /// Number of retry attempts in the Prepare methods; one slot is added for the final phase,
        /// giving a bar maximum of 5.
        /// </summary>
        static readonly int ProgressDelegateMaximum = 4;
        /// <summary>
        /// Time budget for each single retry attempt in the Prepare methods.
        /// </summary>
        static readonly TimeSpan TimeSinceLastGarmeVanStartBeforeWaitForRunning = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Deadline span passed to WaitForGarmeVanServicesForFiveMoreMinutes by PrepareServices.
        /// </summary>
        static readonly TimeSpan TimeToWaitForGarmeVanServicesToGetThere = TimeSpan.FromSeconds(30);

        public void WaitForGarmeVanServicesRunning(bool startIfNeeded, ReportServiceProgressDelegate onStatusTextChanged = null, ServiceIsRunningDelegate onServiceIsRunning = null, CancellationToken cancellationToken = default)
        {
            // Two-minute total budget. On failure, a requested cancellation is rethrown first as
            // OperationCanceledException, so callers can tell it apart from a timeout.
            if (!WaitForGarmeVanServicesRunning(startIfNeeded, TimeSpan.FromMinutes(2), onStatusTextChanged, onServiceIsRunning, cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new System.ServiceProcess.TimeoutException("The GarmeVan service wasn't starting.");
            }
        }

        public string[] GetNotRunningGarmeVanServices()
        {
            // Reads Status without Refresh, and throws InvalidOperationException for a service
            // that isn't installed, unlike GetNotRunningServices.
            return (from a in GarmeVanServiceNames
                    where GetServiceController(a).Status != ServiceControllerStatus.Running
                    select a).ToArray();
        }

        public bool GarmeVanServicesRunning
        {
            get
            {
                foreach (var serviceName in GarmeVanServiceNames)
                {
                    var controller = GetServiceController(serviceName);
                    // Refresh is needed because ServiceController caches Status; the first service
                    // that isn't running ends the check with false.
                    controller.Refresh();
                    if (controller.Status != ServiceControllerStatus.Running)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Lazily yields each name whose service is not running; a lookup or status error, such as
        /// a missing service, counts as not running instead of throwing.
        /// </summary>
        public IEnumerable<string> GetNotRunningServices()
        {
            foreach (var serviceName in GarmeVanServiceNames)
            {
                try
                {
                    if (GetServiceController(serviceName).Status == ServiceControllerStatus.Running)
                        continue;
                }
                catch (Exception)
                {
                }

                yield return serviceName;
            }
        }

        /// <returns>True if the services have reached the desired state, false if they haven't</returns>
        public bool WaitForGarmeVanServicesRunning(bool startIfNeeded, TimeSpan timeout, ReportServiceProgressDelegate onStatusTextChanged = null, ServiceIsRunningDelegate onServiceIsRunning = null, CancellationToken cancellationToken = default)
        {
            // One stopwatch covers all services, so each service gets only what is left of the
            // shared timeout. With 30 s and a first service taking 12 s, the second gets 18 s.
            var sw = Stopwatch.StartNew();
            var index = 0;
            var log = LogManager.GetLogger("GarmeVanServices");

            foreach (var serviceName in GarmeVanServiceNames)
            {
                try
                {
                    // Throws InvalidOperationException for an uninstalled service, which the catch
                    // below turns into a reported failure.
                    var service = GetServiceController(serviceName);
                    if (ServiceHelper.Wait(serviceName,
                        () =>
                        {
                            // The probe refreshes on every call, so each read sees the live state
                            // instead of the cached one.
                            service.Refresh();
                            return service.Status;
                        },
                        (startIfNeeded && EnableAutoStart)
                        ? () => { service.Start(); }
                        : (Action)null,
                        timeout - sw.Elapsed,
                        s =>
                        {
                            log.Info(s);
                        },
                        cancellationToken,
                        ex => log.Error(ex, "{0}: {1}", serviceName, ex.ToString()),
                        s => onStatusTextChanged?.Invoke(s, index, GarmeVanServiceNames.Length)))
                    {
                        // index counts the services already up and is captured by the progress
                        // lambda, so reports for the next service show how many came before it,
                        // out of three.
                        onServiceIsRunning?.Invoke(serviceName);
                        index++;
                    }
                    else
                        return false;
                }
                catch (Exception ex)
                {
                    // Any exception stops the whole wait: later services are not tried and false
                    // is returned.
                    log.Error(ex, "{0}: {1}", serviceName, ex.ToString());
                    onStatusTextChanged?.Invoke(string.Format("{0}: {1}", serviceName, ex), index, GarmeVanServiceNames.Length);
                    return false;
                }
            }

            // Reached only when all three succeeded, so index is 3 here.
            onStatusTextChanged?.Invoke("GarmeVan services up and running ...", index, GarmeVanServiceNames.Length);
            return true;
        }

        bool HaveGarmeVanServicesStartedRecently()
        {
            // All three must be running. Then any service on the machine in StartPending or
            // ContinuePending makes the result false, which sends PrepareServices down the waiting
            // path.
            if (!GarmeVanServicesRunning)
                return false;

            foreach (var serviceController in GetControllers())
            {
                try
                {
                    // Status is read without Refresh, and an error reading one service is ignored,
                    // treating it as settled.
                    var status = serviceController.Status;
                    if (status == ServiceControllerStatus.StartPending || status == ServiceControllerStatus.ContinuePending)
                        return false;
                }
                catch { }
            }

            return true;
        }

        bool WaitForGarmeVanServicesForFiveMoreMinutes(TimeSpan timeout, ReportServiceProgressDelegate onStatusTextChanged, ServiceIsRunningDelegate onServiceIsRunning, CancellationToken cancellationToken)
        {
            // Absolute deadline shared by all services, so time spent on one shortens the wait for
            // the next.
            var deadline = DateTime.UtcNow.Add(timeout);

            // Counts every cached controller, so progress here runs over all services on the
            // machine, not three.
            var totalServices = GetControllers().Length;
            if (onStatusTextChanged != null)
                onStatusTextChanged("Waiting up to five more minutes for the services to start up fully ...", 0f, totalServices);

            var index = 0;

            foreach (var service in GetControllers())
            {
                if (cancellationToken.IsCancellationRequested)
                    return false;

                var serviceName = service.ServiceName;

                if (onStatusTextChanged != null)
                    onStatusTextChanged("Waiting for the service to start up: " + serviceName + " ...", index, totalServices);

                // Only services currently StartPending are waited on; others, including stopped
                // ones, are skipped but still advance index.
                if (service.Status == ServiceControllerStatus.StartPending)
                {
                    var wait = deadline.Subtract(DateTime.UtcNow);
                    // Gives up once the shared deadline has passed, before any further wait.
                    if (wait.Ticks <= 0L)
                        return false;

                    if (onStatusTextChanged != null)
                        onStatusTextChanged("Waiting for the service to start up fully: " + serviceName + " ...", index, totalServices);

                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return false;

                        // Throws System.ServiceProcess.TimeoutException if Running is not reached
                        // in time, which ends the whole wait with false.
                        service.WaitForStatus(ServiceControllerStatus.Running, wait);

                        // Called only for services that were pending and then finished starting.
                        if (onServiceIsRunning != null)
                            onServiceIsRunning(serviceName);
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        return false;
                    }
                }

                index++;
            }

            if (onStatusTextChanged != null)
                onStatusTextChanged("GarmeVan services up and running ...", index, totalServices);

            return true;
        }

        public bool PrepareServices(Action<bool> onNeedToDisplayWaitDialog = null, ReportServiceProgressDelegate onStatusTextChanged = null, ServiceIsRunningDelegate onServiceIsRunning = null, CancellationToken cancellationToken = default)
        {
            // Five progress slots: four retry attempts plus the final pending-wait phase.
            var maxProgress = ProgressDelegateMaximum + 1f;
            var progress = 0f;

            // Maps inner progress into the overall bar: value out of delegateMaximum becomes
            // progress + value/delegateMaximum out of 5. On the second try (progress 1) with two
            // of three services up, that is 1 + 2/3 ≈ 1.67 of 5. A maximum of 0 passes through
            // unchanged. The lambda captures progress, so later changes to it shift the mapping.
            ReportServiceProgressDelegate textAndProgress = (txt, value, delegateMaximum) =>
            {
                if (delegateMaximum != 0f)
                {
                    value = progress + value / delegateMaximum;
                    delegateMaximum = maxProgress;
                }

                onStatusTextChanged?.Invoke(txt, value, delegateMaximum);
            };

            textAndProgress("checking, if the service is running ...", 0f, 0f);

            // Waiting is skipped only when all three services run and nothing is start- or
            // continue-pending.
            if (!HaveGarmeVanServicesStartedRecently())
            {
                try
                {
                    if (onNeedToDisplayWaitDialog != null)
                        onNeedToDisplayWaitDialog(true);

                    // Up to four tries of 30 s each; an exception counts as a failed try, and each
                    // failure advances the bar by one slot.
                    while (progress < ProgressDelegateMaximum)
                    {
                        try
                        {
                            if (WaitForGarmeVanServicesRunning(true, TimeSinceLastGarmeVanStartBeforeWaitForRunning, textAndProgress, onServiceIsRunning, cancellationToken))
                                break;
                        }
                        catch { }

                        progress += 1f;
                    }

                    // A refreshed check decides the outcome, so services that came up after a try
                    // timed out still count as success.
                    if (!GarmeVanServicesRunning)
                    {
                        onNeedToDisplayWaitDialog?.Invoke(false);

                        return false;
                    }

                    // Moves the mapping to the last slot, 4 to 5, whichever try succeeded.
                    progress = ProgressDelegateMaximum;

                    // The result is ignored: the services are already running, so this phase only
                    // waits out pending starts, and true is returned either way.
                    WaitForGarmeVanServicesForFiveMoreMinutes(TimeToWaitForGarmeVanServicesToGetThere, textAndProgress, onServiceIsRunning, cancellationToken);
                }
                catch
                {
                    onNeedToDisplayWaitDialog?.Invoke(false);

                    return false;
                }
            }
            else
            {
                // Already running, so each service is reported through onServiceIsRunning, as it
                // would be after a wait.
                foreach (var serviceName in GarmeVanServiceNames)
                {
                    onServiceIsRunning?.Invoke(serviceName);
                }
            }

            // The dialog is told to close on every exit path, even when it was never shown.
            onNeedToDisplayWaitDialog?.Invoke(false);

            return true;
        }

        /// <summary>
        /// Uses the same retry scheme as PrepareServices but without cancellation or running
        /// notifications. It waits only when a service is not running, ignores pending states and
        /// has no final phase.
        /// </summary>
        public bool PrepareGarmeVanServices(Action<bool> onNeedToDisplayWaitDialog = null, ReportServiceProgressDelegate onStatusTextChanged = null)
        {
            var maxProgress = ProgressDelegateMaximum + 1f;
            var progress = 0f;

            ReportServiceProgressDelegate textAndProgress = (txt, value, delegateMaximum) =>
            {
                if (delegateMaximum != 0f)
                {
                    value = progress + value / delegateMaximum;
                    delegateMaximum = maxProgress;
                }

                onStatusTextChanged?.Invoke(txt, value, delegateMaximum);
            };

            textAndProgress("checking, if the service is running ...", 0f, 0f);

            if (!GarmeVanServicesRunning)
            {
                try
                {
                    if (onNeedToDisplayWaitDialog != null)
                        onNeedToDisplayWaitDialog(true);

                    while (progress < ProgressDelegateMaximum)
                    {
                        try
                        {
                            if (WaitForGarmeVanServicesRunning(true, TimeSinceLastGarmeVanStartBeforeWaitForRunning, textAndProgress, null))
                                break;
                        }
                        catch { }

                        progress += 1f;
                    }

                    if (!GarmeVanServicesRunning)
                    {
                        if (onNeedToDisplayWaitDialog != null)
                            onNeedToDisplayWaitDialog(false);

                        return false;
                    }
                }
                catch
                {
                    if (onNeedToDisplayWaitDialog != null)
                        onNeedToDisplayWaitDialog(false);

                    return false;
                }
            }

            if (onNeedToDisplayWaitDialog != null)
                onNeedToDisplayWaitDialog(false);

            return true;
        }

        ServiceController GetServiceController(string serviceName)
        {
            // Exact, case-sensitive name match in the cached list; a miss throws instead of
            // returning null.
            return GetControllers().FirstOrDefault(r => r.ServiceName == serviceName) ?? throw new InvalidOperationException(serviceName + " is not installed");
        }

        public void Dispose()
        {
            // Uses the same lock as GetControllers, so a reset can't overlap the first fetch.
            // Nulling the field makes the next lookup fetch fresh controllers instead of reusing
            // the released ones.
            lock (fetching)
            {
                if (controllers is not null)
                    controllers.ToMultiDisposable().Dispose();

                controllers = null;
            }
        }
    }
}
