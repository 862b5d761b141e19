using System;
using GarmeVan.Content;

/// <summary>Hands callbacks for the node process (by callback id) to whoever writes them to it.</summary>
internal sealed class CallbackEmitter
{
    public event EventHandler<CallbackEmittedEventArgs> CallbackEmitted;

    public void EmitCallback(int id, object[] args)
    {
        CallbackEmitted?.Invoke(this, new CallbackEmittedEventArgs(id, args));
    }
}

/// <summary>Line prefixes of the node script's stdio protocol.</summary>
internal static class EventDispatch
{
    public const string CallbackDataPrefix = "#cb:";
}

internal static class InputProcessService
{
    public const string InDataPrefix = "#in:";
}
