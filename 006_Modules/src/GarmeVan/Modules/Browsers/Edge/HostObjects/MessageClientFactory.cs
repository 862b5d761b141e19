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
    public class MessageClientFactory
    {
        private readonly ProtectedBridge _owner;

        // disposes all created MessageClients
        private readonly System.Collections.Generic.List<JavaScriptCOM.MessageClientProxy> _createdClients = new System.Collections.Generic.List<JavaScriptCOM.MessageClientProxy>();

        private readonly object _createdClientsLock = new object();

        public MessageClientFactory(ProtectedBridge owner)
        {
            _owner = owner;

            if (_owner.HasFrame())
                _owner.frame.ContentLoading += OnContentLoading;
            else
                _owner.webView.ContentLoading += OnContentLoading;
        }

        private void OnContentLoading(object sender, Microsoft.Web.WebView2.Core.CoreWebView2ContentLoadingEventArgs e)
        {
            // dispose all clients when a new web page is loading
            if (_owner.HasFrame())
                _owner.frame.ContentLoading -= OnContentLoading;
            else
                _owner.webView.ContentLoading -= OnContentLoading;

            lock (_createdClientsLock)
            {
                foreach (var client in _createdClients)
                    client.Dispose();

                _createdClients.Clear();
            }
        }

        public JavaScriptCOM.MessageClientProxy Create(string address)
        {
            lock (_createdClientsLock)
            {
                var result = new JavaScriptCOM.MessageClientProxy(address, a => _owner.HostForm.BeginInvoke(a));
                _createdClients.Add(result);
                return result;
            }
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public void Dispose()
        {
            lock (_createdClientsLock)
            {
                foreach (var client in _createdClients)
                    client.Dispose();

                _createdClients.Clear();
            }
        }
    }
}
