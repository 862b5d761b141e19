/*
 * Reports 1 when any interface of the supplied WlanClient is connected and 0 otherwise; it needs
 * no setup, so it always counts as initialized.
 */
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Longinus.Client.PerformanceSystem.Wlan;
using WlanApi = Dralevio.Longinus.Client.PerformanceSystem.Wlan.WlanApi;
using System;

internal sealed class WlanConnectionCounter : k_CounterBase
{
    private static readonly ILogger Log = LoggerFactory.Default.Create(nameof(WlanConnectionCounter));
    private readonly WlanClient _wlanClient;

    public WlanConnectionCounter(WlanClient wlanClient, long id, ICounterDefinition counterDefinition)
        : base(id, counterDefinition)
    {
        Microsoft.Requires.NotNull(wlanClient, nameof(wlanClient));

        _wlanClient = wlanClient;
    }

    public override bool IsInitialized => true;

    public override void Initialize()
    {
        // ignored
    }

    public override float NextValue()
    {
        try
        {
            // Returns on the first connected interface; an interface whose state cannot be read is
            // logged at debug level and skipped, so later interfaces are still checked.
            foreach (var @interface in _wlanClient.Interfaces)
            {
                try
                {
                    if (@interface.InterfaceState == WlanApi.WlanInterfaceState.Connected)
                        return 1f;
                }
                catch (Exception ex)
                {
                    Log.Debug(ex, "CounterWlanConnected: " + ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            // Failures while enumerating the interfaces are logged at info level and read as 0
            // rather than thrown.
            Log.Info(ex, "CounterWlanConnected: " + ex.Message);
        }

        return 0f;
    }
}
