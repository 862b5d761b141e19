namespace Dralevio.Longinus.Client.PerformanceSystem;

/// <summary>
/// Names in the server's counter definitions that the client serves with its own counters instead of a Windows
/// performance counter (hardware sensors, WLAN, and the TCP connection counters). The texts are not in the code:
/// the TCP ones are Windows' own category and counter names.
/// </summary>
public static class k_BaseDefinitions
{
  public const string CategoryNameD3D9 = "D3D9";
  public const string CategoryNameWLAN = "WLAN";
  public const string CounterNameWLANSignalQuality = "Signal Quality";
  public const string CounterNameWLANSignalStrength = "Signal Strength";
  public const string InstanceNameWLANStats = "Stats";
  public const string CategoryNameTCPIPv4 = "TCPv4";
  public const string CategoryNameTCPIPv6 = "TCPv6";
  public const string CounterNameTCPEstablishedConnections = "Connections Established";
}
