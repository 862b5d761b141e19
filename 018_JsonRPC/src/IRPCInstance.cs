namespace JsonRPC
{
    /// <summary>
    /// Marks an RPC type whose objects are published each under their own instance id (<c>name.&lt;n&gt;</c>).
    /// </summary>
    public interface IRPCInstance
    {
    }

    /// <summary>
    /// Marks an RPC instance that dies with the client connection that created it.
    /// </summary>
    public interface IRPCLifeTimeBoundToOwningClientConnection : IRPCInstance
    {
    }

    /// <summary>
    /// Marks a module that <see cref="AuxiliaryModules"/> creates on first use (non-abstract, parameterless constructor).
    /// </summary>
    public interface IAuxiliaryModule
    {
    }
}
