/*
 * Routes log entries to NLog: each entry is first normalized by FixLogEntry, then dropped if its
 * level is below MinLogLevelForGarmeVanLog, unless its facility is exempt from level filtering.
 * Kept entries raise the log-generated notification and are written to an NLog logger named after
 * the entry's facility, cached per facility in a concurrent dictionary. The class also prunes
 * archived log files in the history folder under the root log directory, which it reads from
 * NLog's global diagnostics context.
 */
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using NLog;
using LogLevel = GarmeVan.Common.Contracts.Logger.LogLevel;

namespace GarmeVan.Service.Modules;

[SuppressMessage( "Reliability", "CA2000:Dispose objects before losing scope", Justification = "We don't want to dispose the static NLogConfiguration class." )]
public sealed class GarmeVanServiceLogger : LoggerBase, IGarmeVanServiceLogger
{
    /// <summary>
    /// Defaults to Trace, the lowest level handled here, so nothing is filtered until a caller
    /// raises it.
    /// </summary>
    private LogLevel _minLogLevelForGarmeVanLog = LogLevel.Trace;
    private readonly ConcurrentDictionary<string, NLog.Logger> _nLoggers = new();

    public GarmeVanServiceLogger( string? nLogConfigFilePath = null )
        : base( NLogLoggerFacilities.GarmeVanService )
    {
        // Runs before any entry can be written, so the NLog configuration is set up before the
        // first WriteToNLog call.
        NLogConfiguration.Initialize( nLogConfigFilePath );
    }

    public void Dispose()
    {
        // Only flushes NLog's buffered output; the shared NLog configuration and cached loggers
        // are left as they are.
        LogManager.Flush();
    }

    private string GetLogFilesDirectoryName()
    {
        return GlobalDiagnosticsContext.Get( NLogConfiguration.ROOT_LOG_DIRECTORY_PATH_PROPERTY )!;
    }

    public LogLevel MinLogLevelForGarmeVanLog
    {
        get => _minLogLevelForGarmeVanLog;
        set => _minLogLevelForGarmeVanLog = value;
    }

    public override void WriteLog( LogEntry logEntry )
    {
        FixLogEntry( ref logEntry );

        // The level check runs after FixLogEntry, so it sees the corrected entry.
        if( !ShouldLog( logEntry ) )
            return;

        FireLogGenerated( logEntry );
        WriteToNLog( logEntry );
    }

    public void DeleteArchivedFilesOlderThan( int deleteArchivedLogFilesOlderThanDays )
    {
        var historyPath = Path.Combine( GetLogFilesDirectoryName(), NLogConfiguration.HISTORY_FOLDER_NAME );
        if( !Directory.Exists( historyPath ) )
            return;
        foreach( var filePath in Directory.EnumerateFiles( historyPath, "*" ) )
        {
            try
            {
                var lastWriteUtc = File.GetLastWriteTimeUtc( filePath );
                // The cutoff is recomputed for each file; with 7 days, a file last written 8 days
                // ago is deleted and one written 6 days ago is kept. Zero days deletes every file
                // written before now.
                if( lastWriteUtc < DateTime.UtcNow - TimeSpan.FromDays( deleteArchivedLogFilesOlderThanDays ) )
                    File.Delete( filePath );
            }
            catch
            {
                // ignored
            }
        }
    }

    private bool ShouldLog( LogEntry logEntry )
    {
        // Facilities in this set bypass the level threshold entirely.
        if( !LogFacilities.FacilitiesProhibitedFromLogLevelFiltering.Contains( logEntry.Facility ) )
        {
            if( logEntry.Level < MinLogLevelForGarmeVanLog )
                return false;
        }

        return true;
    }

    internal void WriteToNLog( LogEntry logEntry )
    {
        var nLogger = GetNLogger( logEntry );
        var message = logEntry.Text;
        if( logEntry.Parameters != null )
        {
            if( logEntry.Parameters.Any() )
            {
                // Each parameter goes on its own tab-indented line; Text "Started" with {Port: 80}
                // becomes "Started", a newline, then "\tPort=80".
                message += Environment.NewLine + string.Join( Environment.NewLine, logEntry.Parameters.Select( _ => "\t" + _.Key + "=" + _.Value ) );
            }
        }

        // Warning maps to NLog Warn and Critical to Fatal; any level not listed here writes
        // nothing.
        switch( logEntry.Level )
        {
            case LogLevel.Trace:
                nLogger.Trace( message );
                break;

            case LogLevel.Debug:
                nLogger.Debug( message );
                break;

            case LogLevel.Info:
                nLogger.Info( message );
                break;

            case LogLevel.Warning:
                nLogger.Warn( message );
                break;

            case LogLevel.Error:
                nLogger.Error( message );
                break;

            case LogLevel.Critical:
                nLogger.Fatal( message );
                break;
        }
    }

    private NLog.Logger GetNLogger( LogEntry logEntry )
    {
        if( !_nLoggers.TryGetValue( logEntry.Facility, out var logger ) )
        {
            logger = LogManager.GetLogger( logEntry.Facility );
            // The TryAdd result is ignored: if another thread stored a logger first, this call
            // still returns the one it fetched, and the stored entry stays.
            _ = _nLoggers.TryAdd( logEntry.Facility, logger );
        }

        return logger;
    }
}
