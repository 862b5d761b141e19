/*
 * Answers whether a session is attached to the physical console and whether that session is in the
 * Active connection state.
 */
using Dralevio.Common.TerminalServices;
using GarmeVan.Remote.Client;

internal sealed class TerminalSessionHelper : ITerminalSessionHelper
{
    bool ITerminalSessionHelper.IsPhysicalConsoleActive()
    {
        var session = k_TerminalSession.GetForPhysicalConsole();
        return session.State == e_SessionConnectionState.Active;
    }

    bool ITerminalSessionHelper.IsPhysicalConsoleExist()
    {
        return k_TerminalSession.TryGetIdForPhysicalConsole(out var _);
    }
}
