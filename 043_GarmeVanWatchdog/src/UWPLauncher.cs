/*
 * Launches an installed UWP app and returns its process ID. It first resolves the given id into an
 * app user model ID, then creates the activation manager, then activates the app with retries.
 * Each step that fails passes the HRESULT and exception type to the optional logDiagnostic
 * callback and then rethrows. ActivateApplication receives the activation and the delay as
 * delegates, so its retry loop does not depend on COM or the real clock. It retries only a
 * COMException whose HRESULT IsAccessDenied accepts, for up to 10 attempts spaced 500 ms apart.
 */
using GarmeVan.Uwp;
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using Windows.Management.Deployment;

namespace GarmeVan.Watchdog
{
    public class UWPLauncher
    {
        /// <summary>
        /// This public overload does no diagnostic logging.
        /// </summary>
        public static uint LaunchApp(string id, string arguments, NativeUWPMethods.UWPPackageIdentifierType identifierType, PackageManager packageManager = null)
        {
            return LaunchApp(id, arguments, identifierType, packageManager, logDiagnostic: null);
        }

        internal static uint LaunchApp(string id, string arguments, NativeUWPMethods.UWPPackageIdentifierType identifierType, PackageManager packageManager, Action<string> logDiagnostic)
        {
            string appUserModelId;
            try
            {
                appUserModelId = NativeUWPMethods.GetAppUserModelId(id, identifierType, packageManager);
                // An empty or null ID is thrown inside the try block, so the catch below logs it
                // the same way as a failure raised by the resolver.
                if( string.IsNullOrEmpty( appUserModelId ) )
                {
                    throw new InvalidOperationException( "Failed to resolve an app user model ID for the installed UWP app." );
                }
            }
            catch( Exception ex )
            {
                logDiagnostic?.Invoke( $"Resolve AUMID failed. hr=0x{ex.HResult:X8}, type={ex.GetType().Name}" );
                throw;
            }

            logDiagnostic?.Invoke("LaunchApp step: Create application manager.");
            NativeUWPMethods.IApplicationActivationManager activation;
            try
            {
                activation = new NativeUWPMethods.ApplicationActivationManager();
            }
            catch( Exception ex )
            {
                logDiagnostic?.Invoke( $"Create application manager failed. hr=0x{ex.HResult:X8}, type={ex.GetType().Name}" );
                throw;
            }

            return ActivateApplication(
                () => {
                    // A null arguments value is sent as an empty string.
                    IntPtr activationResult = activation.ActivateApplication(appUserModelId, arguments ?? string.Empty, NativeUWPMethods.ActivateOptions.NoErrorUI, out uint processId);
                    int hr = activationResult.ToInt32();
                    // A negative HRESULT signals failure. ThrowExceptionForHR builds an exception
                    // from it, and only an exception of type COMException can be retried below.
                    if( hr < 0 )
                    {
                        Marshal.ThrowExceptionForHR( hr );
                    }

                    return processId;
                },
                Thread.Sleep,
                logDiagnostic );
        }

        internal static uint ActivateApplication(Func<uint> activate, Action<int> delay, Action<string> logDiagnostic)
        {
            uint processId = 0;
            int attempt = 1;
            var stopwatch = Stopwatch.StartNew();

            while (true)
            {
                try
                {
                    uint activatedProcessId = activate();
                    // An ID of 0 counts as a failure. It raises InvalidOperationException, which
                    // is never retried.
                    if (activatedProcessId == 0)
                    {
                        throw new InvalidOperationException("Failed to activate the UWP application. The process ID is 0.");
                    }

                    processId = activatedProcessId;
                    logDiagnostic?.Invoke($"LaunchApp step: Activate application succeeded on attempt {attempt}. Elapsed: {stopwatch.ElapsedMilliseconds} ms, processId: {processId}.");

                    return processId;
                }
                catch (Exception ex)
                {
                    // Attempts 1 to 9 may retry, while attempt 10 rethrows. That allows at most 10
                    // calls to activate and 9 waits, a total of 4.5 s of delay.
                    bool canRetry = ex is COMException && IsAccessDenied(ex.HResult) && attempt < 10;
                    logDiagnostic?.Invoke($"LaunchApp step: Activate application attempt {attempt} failed. Elapsed: {stopwatch.ElapsedMilliseconds} ms, hr=0x{ex.HResult:X8}, type={ex.GetType().Name}, retry={canRetry}.");

                    if (!canRetry)
                    {
                        throw;
                    }
                }

                // This line runs only after a failure that can be retried, because success returns
                // and any other failure rethrows.
                delay(500);
                attempt++;
            }

        }

        private static bool IsAccessDenied(int hr)
        {
            // The unchecked casts are needed because both hex literals are greater than
            // int.MaxValue.
            return hr == unchecked((int)0x87B20C15) || hr == unchecked((int)0x80270134);
        }
    }
}
