/*
 * Exposes process dump operations: full dumps of the current process and exception dumps are
 * delegated to MiniDumpHelper, while crash dumps of another process are handed to an external
 * ProcDump executable. Full-dump requests share one running task, guarded by a lock.
 */
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.MiniDump;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace GarmeVan.Service.Modules;

public sealed class GarmeVanServiceMiniDump : IGarmeVanServiceMiniDump
{
    private Task? _createGarmeVanProcessDumpTask;
    private readonly object _createGarmeVanProcessDumpTaskLock = new();

    /// <summary>
    /// Creates a full minidump when called the first time, returns a cached task on following calls to save resources.
    /// </summary>
    /// <returns>Returns created full minidump or cached task</returns>
    public Task CreateFullGarmeVanProcessDump()
    {
        lock( _createGarmeVanProcessDumpTaskLock )
        {
            // While a dump is still running, callers get the same task; once it has completed,
            // whether it succeeded or faulted, the next call starts a new dump.
            if( _createGarmeVanProcessDumpTask == null || _createGarmeVanProcessDumpTask.IsCompleted )
                _createGarmeVanProcessDumpTask = MiniDumpHelper.CreateFullGarmeVanProcessDump();
            return _createGarmeVanProcessDumpTask;
        }
    }

    public void MiniDumpException( string dumpDirectory, string fileName, uint threadId, IntPtr exceptionPointers, uint processId, IntPtr processHandle )
    {
        MiniDumpHelper.MiniDumpException( dumpDirectory, fileName, threadId, exceptionPointers, processId, processHandle );
    }

    public void CreateMiniDumpWhenProcessCrashes( uint processId, string dumpFilePath )
    {
        // The relative path resolves against the current working directory, so nothing happens if
        // ProcDump isn't found there.
        if( !File.Exists( "programs\\ProcDump.exe" ) )
            return;
        // Quotes are stripped from the path so it can't end the quoted argument early; a null path
        // leaves empty quotes.
        var arguments = $"-ma -e 1 -w {processId} \"{dumpFilePath?.Replace( "\"", string.Empty )}\"";
        // Only the Process handle is disposed; ProcDump keeps running on its own and is not
        // awaited.
        Process.Start( "programs\\ProcDump.exe", arguments )?.Dispose();
    }
}
