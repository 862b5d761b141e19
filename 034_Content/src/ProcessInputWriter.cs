using System;
using System.Diagnostics;
using System.IO;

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
}
