namespace GarmeVan.Modules.Browsers.Edge.HostObjects
{
    /////////////////////////////
    // WARNING: this object is accessible to unprotected websites and must not give access to anything that could break out of
    // the JSON RPC protocol; any of its public methods can and will be called by unprotected websites and could be used for exploits!
    /// <summary>
    /// Used to connect to GarmeVan.Modules.Bridge.exe
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class GarmeVanEdgeBridge
    {
        private readonly ProtectedBridge _owner;
        private readonly MessageClientFactory _messageClientFactory;
        private readonly ModuleLoader _moduleLoader;

        public GarmeVanEdgeBridge(ProtectedBridge owner)
        {
            _owner = owner;
            _messageClientFactory = new MessageClientFactory(owner);
            _moduleLoader = new ModuleLoader();
        }

        public MessageClientFactory MessageClientFactory => _messageClientFactory;
        public ModuleLoader ModuleLoader => _moduleLoader;
        public long GetCurrentWindowHandle() => _owner.Tab.WindowHandle;

        [System.Runtime.InteropServices.ComVisible(false)]
        public void Dispose()
        {
            _messageClientFactory.Dispose();
        }
    }
}
