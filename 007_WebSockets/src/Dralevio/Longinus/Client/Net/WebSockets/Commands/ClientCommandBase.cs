using System;
using Newtonsoft.Json;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

/// <summary>
/// Base of the outbound commands: a command is completed by its first result unless it overrides ProcessResult.
/// </summary>
internal abstract class ClientCommandBase : IWebSocketClientCommand
{
    protected ClientCommandBase(string name, int version)
    {
        Name = name;
        Version = version;
    }

    public string Name { get; }

    public int Version { get; }

    public bool IsCompleted { get; private set; }

    public abstract ClientCommandData GetData();

    public abstract Type GetResultType();

    public virtual void ProcessResult(ClientCommandResult result)
    {
        SetCompleted(true);
    }

    protected void SetCompleted(bool completed)
    {
        IsCompleted = completed;
    }

    protected string EncodeAsString(object value) => JsonConvert.SerializeObject(value);

    public virtual void Dispose()
    {
    }

    public override string ToString() => Name;
}
