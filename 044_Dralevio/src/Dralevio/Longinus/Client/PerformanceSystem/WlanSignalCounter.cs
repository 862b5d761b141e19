/*
 * Reports WLAN signal quality as a performance counter value. Each NextValue call walks the
 * client's interfaces and returns the signal quality of the first connected one, or 0 if none is
 * connected. A failure on one interface is logged at debug level and that interface is skipped. A
 * failure while enumerating the interfaces is logged at info level. Initialization needs no work,
 * so the counter always reports itself as initialized.
 */
using System;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Longinus.Client.PerformanceSystem.Wlan;
using Dralevio.Longinus.Client.PerformanceSystem.Wlan.WlanApi;

namespace Dralevio.Longinus.Client.PerformanceSystem;

using static Dralevio.Longinus.Client.PerformanceSystem.Wlan.WlanClient;

internal sealed class WlanSignalCounter(WlanClient wlanClient, long instance_id, ICounterDefinition definition) : k_CounterBase(instance_id, definition)
{
    private static readonly ILogger m_Logger = LoggerFactory.Default.Create<WlanSignalCounter>();
    private readonly WlanClient m_WlanClient = Requires.NotNull(wlanClient);

    public override bool IsInitialized => true;

    public override void Initialize()
    {
    }

    /// <summary>
    /// Returns as soon as one connected interface yields a value, so when several adapters are
    /// connected only the first in enumeration order is reported; 0 also comes back when every
    /// interface fails.
    /// </summary>
    public override float NextValue()
    {
        try
        {
            foreach (var wlanInterface in m_WlanClient.Interfaces)
            {
                try
                {
                    if (wlanInterface.InterfaceState != WlanInterfaceState.Connected)
                        continue;
                    return wlanInterface.CurrentConnection.wlanAssociationAttributes.wlanSignalQuality;
                }
                catch (Exception e)
                {
                    m_Logger.Debug(e, "An exception occured during WLAN link quality counter: " + e.Message);
                }
            }
        }
        catch (Exception e)
        {
            m_Logger.Info(e, "An exception occured during WLAN link quality counter: " + e.Message);
        }

        return 0.0f;
    }
}
