using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeVan.SiteRemote;

/// <summary>
/// Nachrichten Logdienst von GarmeVan.
/// </summary>
public interface IMessageLogService
{
    /// <summary>
    /// Schreibt ein logdatei Nachrichten.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <param name="type">The type.</param>
    /// <param name="level">The level.</param>
    /// <param name="facility">Der Name der WIn32-Anwendung bzwn. JobID</param>
    /// <param name="text">The text.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    Task WriteAsync(DateTime time, short type, LogLevel level, string facility, string text, IDictionary<string, string> parameters = null);
}
