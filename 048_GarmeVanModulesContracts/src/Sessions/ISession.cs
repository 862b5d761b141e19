using JsonRPC;

using System;
using System.Threading.Tasks;

using GarmeVan.Modules.Contracts.Resources;


namespace GarmeVan.Modules.Contracts.Sessions
{
    // A session is something that begins, lasts for a while and ends eventually.
    // The session holds every resource that is used by GarmeVan and a session.
    // When the session shuts down, it will also shutdown and cleanup all the
    // resources that are bound to it.
    [RPC( "garmeVan.session" ), RPCIncludeEnumInJavaScriptProxy( typeof( WellKnownCleanupHandlerPriorities ) )]
    public interface ISession
        : IRPCLifeTimeAwareInstance
        , IDisposable
    {
        // Gets the name of this session.
        [RPCProperty]
        string							Name { get; }

        [RPCProperty]
        bool IsActive { get; }
		[RPCProperty]
		bool IsEnding { get; }
	    [RPCProperty]
	    ISessionCleanupHandler[] CleanupHandlers { get; }

		// Ends the session. The ending of a session is asynchronous so you must listen for the SessionEnd event
		[RPCMethod]
		void							End();

        // Restarts the session. The restart of a session is asynchronous so you must listen for the SessionBegin event
        [RPCMethod]
        void							Restart();

        // Begins the session. The beginning of the session is asynchronous and you must listen for the SessionBegin event
        [RPCMethod]
        void							Begin();

        [RPCMethod]
        Task BeginAsync();

        [RPCMethod]
        Task EndAsync();

        [RPCMethod]
        Task RestartAsync();

        // Raised when the session was started. This will only be due after a .Begin() method call.
        [RPCEvent]
        event SessionBeginEventHandler		SessionBegin;


        [RPCEvent]
        event SessionBeginEventHandler		PreSessionBegin;


        // Raised when the session ended. This will only be due after a .End() method call.
        [RPCEvent]
        event SessionEndEventHandler			SessionEnd;


        [RPCEvent]
        event SessionEndEventHandler			PreSessionEnd;


        // Raised when the session is going to end (asynchronous). Listen to this event if you need to be informed when
        // the session is ending.
        [RPCEvent]
        event SessionEndingEventHandler		SessionEnding;


        [RPCEvent]
        event SessionEndingEventHandler		PreSessionEnding;


        [RPCEvent]
        event SessionTimeoutEventHandler                 Timeout;


        [RPCMethod]
        ISessionCleanupHandler CreateCleanupHandler( string name, int priority = 0 );


        [RPCMethod]
        void   RemoveCleanupHandler( ISessionCleanupHandler handler );


        // Adds the given resource to a list of resources, that are going to be deleted if this session ends.
        // A resource is deleted after all cleanup hanlders are done.
        // Once a resource is deleted, it will be removed from the list of resource that need to be deleted when this session ends.
        [RPCMethod]
        void													AddResourcesToRemoveWhenEnding( IResource resource, int priority = 0 );

        // Removed the given resource from the cleanup list.
        [RPCMethod]
        void													RemoveResourceToRemoveWhenEnding( IResource resource );


        // Gets the list that is used to determine resources that need to be cleared once the session is ended.
        [RPCProperty]
        IResource[]												ResourcesToRemoveWhenEnding { get; }
    }
}
