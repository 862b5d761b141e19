using JsonRPC;

using GarmeVan.Modules.Contracts.Resources;



namespace GarmeVan.Modules.Contracts.Sessions
{
    // A cleanup handler is there to do stuff once the session has been ended/restarted.
    // When a session should shut down, several handlers are added to determine the order the resources
    // are cleaned up. This is similar to the way Windows shuts down.
    [RPC( "garmeVan.session.cleanupHandler" )]
    public interface ISessionCleanupHandler
        : IResource
    {
        // Gets the name of this cleanup handler.
        [RPCProperty( CacheType.Fixed )]
        string			            Name { get; }

        // Gets the priority of the cleanup handler
        [RPCProperty( CacheType.Fixed )]
        int			                Priority { get; }

        // Gets a value indicating whether the handler has been processed already.
        [RPCProperty]
        bool                         IsFinished { get; }

        // Gets a value indicating whether this hanlder is still needs cleanup.
        [RPCProperty]
        bool                         IsCleanupNeeded { get; }

        // Gets the session.
        [RPCProperty(CacheType.Fixed)]
        ISession     Session { get; }

        // Tells the session that this handler has finished
        // cleaning up.
        [RPCMethod]
        void    Finish();

        // Raised when the cleanup handler starts to cleanup.
        // You must subscribe to this event, otherwise GarmeVan will not wait for your cleanup to
        // finish before proceeding.
        [RPCEvent]
        event SessionCleanupHandlerNeedsCleanupEventHandler            NeedsCleanup;

        // Raised when the hanlders finished cleaning up.
        [RPCEvent]
        event SessionCleanupHandlerFinishedEventHandler               Finished;
    }
}
