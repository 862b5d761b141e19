/*
 * Runs client startup in a fixed order: connect, then prepare the shell, then refresh windows. A
 * failed connection stops everything with a TimeoutException before the shell is touched.
 */
using System;
using System.Threading.Tasks;
using JsonRPC;

internal static class ClientStartupHelper
{
    public static async Task PrepareAsync(Func<MessageClientStartOptions, Task<bool>> connectAsync,
        Func<Task> prepareShellAsync, Action refreshWindows)
    {
        // A false result from the connect delegate, for example after the 30-second limit, counts
        // as a timeout. Because of ConfigureAwait(false), the later steps may run off the caller's
        // context.
        if (!await connectAsync(new MessageClientStartOptions
            {
                Timeout = TimeSpan.FromSeconds(30.0)
            }).ConfigureAwait(continueOnCapturedContext: false))
        {
            throw new TimeoutException(StringResolver.GetString(-1889600278));
        }

        await prepareShellAsync().ConfigureAwait(continueOnCapturedContext: false);
        refreshWindows();
    }
}
