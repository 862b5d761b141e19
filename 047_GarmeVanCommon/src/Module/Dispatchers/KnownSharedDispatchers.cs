/*
 * Hands out shared dispatchers under fixed string keys through SharedDispatchers. Each method
 * passes the caller's source file path, filled in by CallerFilePath, as intendedUsage. UtilitySTA
 * also passes true as a third argument, and UI returns a window dispatcher instead.
 */
using System.Runtime.CompilerServices;

namespace GarmeVan.Common.Module.Dispatchers {
  public static class KnownSharedDispatchers {
    public static SharedDispatcher Sensors( [CallerFilePath] string? intendedUsage = null ) {
      return SharedDispatchers.GetSharedDispatcher( "GarmeVan.SensorDispatcher", intendedUsage );
    }

    public static SharedDispatcher Utility([CallerFilePath] string? intendedUsage = null) {
      return SharedDispatchers.GetSharedDispatcher("GarmeVan.Utility", intendedUsage);
    }

    public static SharedDispatcher Printers([CallerFilePath] string? intendedUsage = null) {
      return SharedDispatchers.GetSharedDispatcher("GarmeVan.Printers", intendedUsage);
    }

    public static SharedDispatcher UtilitySTA([CallerFilePath] string? intendedUsage = null) {
      return SharedDispatchers.GetSharedDispatcher("GarmeVan.UtilitySTA", intendedUsage, true);
    }

    public static SharedWindowDispatcher UI([CallerFilePath] string? intendedUsage = null) {
      return SharedDispatchers.GetSharedWindowDispatcher("GarmeVan.WindowDispatcher", intendedUsage);
    }
  }
}
