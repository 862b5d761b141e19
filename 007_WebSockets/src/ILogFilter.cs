using System;
using System.Collections.Generic;
using Dralevio.Common.LogMessages;

/// <summary>
/// Which log messages go to the server and how many at once (kept by LogFilterProvider).
/// </summary>
internal interface ILogFilter
{
    Predicate<ILogMessage> GetFilter();

    void Configure(int maxEntries, int maxTotalSize, IEnumerable<string> facilities, IEnumerable<e_LogLevel> levels);

    int GetMaxEntries();

    int GetMaxTotalSize();
}
