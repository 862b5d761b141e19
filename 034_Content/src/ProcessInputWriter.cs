using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

internal static class ProcessInputWriter
{
    public static bool TryWriteLine(Process process, string line)
    {
        try
        {
            lock (process)
            {
                if (process.HasExited)
                {
                    return false;
                }
                process.StandardInput.WriteLine(line);
            }
            return true;
        }
        catch (Exception exception) when (exception is IOException || exception is InvalidOperationException)
        {
            ServiceDiagnostics.Failure(EmbeddedStrings.Lookup(-1726071008), exception);
            return false;
        }
    }

    public static void CloseInput(Process process)
    {
        try
        {
            lock (process)
            {
                process.StandardInput.Close();
            }
        }
        catch (Exception exception) when (exception is IOException || exception is InvalidOperationException)
        {
            ServiceDiagnostics.Failure(EmbeddedStrings.Lookup(-1726070971), exception);
        }
    }

    /// <summary>
    /// Until <paramref name="exit"/> is set: runs <paramref name="start"/> (which returns when the process must go) while
    /// <paramref name="run"/> is set and <paramref name="reset"/> is not, then <paramref name="stop"/>; waits
    /// <paramref name="delayMs"/> between rounds.
    /// </summary>
    public static void RunLoop(WaitHandle run, WaitHandle reset, WaitHandle exit, Action start, Action stop, int delayMs)
    {
        while (!exit.WaitOne(0))
        {
            if (run.WaitOne(0) && !reset.WaitOne(0))
            {
                try
                {
                    start();
                }
                catch (Exception exception)
                {
                    ServiceDiagnostics.Failure(nameof(RunLoop), exception);
                }
                finally
                {
                    stop();
                }
            }

            exit.WaitOne(delayMs);
        }
    }

    /// <summary>Closes the input of the process and kills it when it has not exited.</summary>
    public static void EnsureExited(Process process)
    {
        CloseInput(process);
        try
        {
            if (!process.WaitForExit(1000))
            {
                process.Kill();
                process.WaitForExit(5000);
            }
        }
        catch (InvalidOperationException)
        {
            // not started or already gone
        }
    }
}
