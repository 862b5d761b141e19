using JsonRPC;


namespace GarmeVan.Modules.Contracts.Prerequisites
{
    [RPC( "garmeVan.prerequisites" )]
    public interface IPrerequisites
    {
        [RPCProperty(CacheType.Fixed)]
        bool      HasUnfullfilledPrerequisites { get; }       // Gets a value indicating whether this instance has unfullfilled prerequisites.

        [RPCProperty(CacheType.Fixed)]
        Prerequisite[]  All { get; }        // Get's the Initialization prerequisites.
    }
}
