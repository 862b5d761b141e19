/*
 * Ping bookkeeping for an application: last ping time, ping count and its Process.
 */
using System;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Watchdog
{
    public interface IPingingApp
    {
        DateTime? LastPingUtc { get; set; }
        int Pings { get; set; }
        Process Process { get; set; }
    }
}
