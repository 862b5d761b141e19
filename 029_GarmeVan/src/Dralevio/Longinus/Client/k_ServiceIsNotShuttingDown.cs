/*
 * Gives the watchdog a go-ahead check. Execute polls the service-shutdown predicate 25 times at
 * 200 ms intervals and returns false as soon as it turns true. After about five seconds it returns
 * true only if Windows is not shutting down.
 */
using System;
using System.Threading;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Watchdog.Actions;

namespace Dralevio.Longinus.Client
{
  class k_ServiceIsNotShuttingDown : k_ActionBase
  {
    readonly Func<bool> serviceShuttingDownPredicate;
    readonly Func<bool> windowsShuttingDownPredicate;

    public k_ServiceIsNotShuttingDown(Func<bool> serviceShuttingDownPredicate, Func<bool> windowsShuttingDownPredicate)
    {
      Requires.NotNull(serviceShuttingDownPredicate, nameof(serviceShuttingDownPredicate));
      Requires.NotNull(windowsShuttingDownPredicate, nameof(windowsShuttingDownPredicate));
      this.windowsShuttingDownPredicate = windowsShuttingDownPredicate;
      this.serviceShuttingDownPredicate = serviceShuttingDownPredicate;
      // Marked initialized here because the constructor already holds everything Execute needs.
      IsInitialized = true;
    }

    // k_ActionBase overrides
    public override bool Execute()
    {
      for (int i = 0; i < 25; i++)
      {
        if (serviceShuttingDownPredicate())
        {
          return false;
        }
        Thread.Sleep(200);
      }
      return !windowsShuttingDownPredicate();
    }

  }
}
