/*
 * ProtectedBridge is the object page script sees as "GarmeVan". It hands out a GarmeVanEdgeBridge
 * only when Unlock receives the password that InitializeWebViewAsync passes to the initialization
 * script. The two FrameCreated handlers each build a child ProtectedBridge for the new frame,
 * register it in that frame under the same name, and dispose and forget it when the frame is
 * destroyed. Dispose releases child frame bridges and then unlocked bridges, both under one shared
 * lock.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Browsers;
using WebView2 = Microsoft.Web.WebView2.Core;

namespace GarmeVan.Modules.Browsers.Edge.HostObjects
{
    /////////////////////////////
    // WARNING: this object is accessible to all websites and must not give access to anything that could break out of
    // the JSON RPC protocol; any of its public methods can and will be called by unprotected websites and could be used for exploits!
    /// <summary>
    /// Used to connect to GarmeVan.Modules.Bridge.exe
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class ProtectedBridge
    {
        internal readonly WebView2.CoreWebView2 webView;
        internal readonly WebView2.CoreWebView2Frame frame;
        /// <summary>
        /// Unlock compares its argument against this value, and InitializeWebViewAsync hands it to
        /// the initialization script as "garmevanEdgeBridgePassword".
        /// </summary>
        private readonly string _password;
        /// <summary>
        /// Guards both owned lists, because frame events, Destroyed callbacks, Unlock and Dispose
        /// can all change them.
        /// </summary>
        private readonly object _ownedHostObjectsLock;
        private readonly System.Collections.Generic.List<GarmeVanEdgeBridge> _ownedHostObjects;
        private readonly System.Collections.Generic.List<ProtectedBridge> _ownedIFrameHostObjects;
        private System.Windows.Forms.Form _form;
        private readonly ITab _garmeVanTab;

        internal bool HasFrame()
        {
            // A null frame marks the bridge of the top-level webview; MessageClientFactory uses
            // this to pick which ContentLoading event to follow.
            return frame != null;
        }

        private void _webview2Core_FrameCreated(object sender, WebView2.CoreWebView2FrameCreatedEventArgs e)
        {
            var frame = e.Frame;
            lock (_ownedHostObjectsLock)
            {
                var protectedFrameBridge = new ProtectedBridge(frame, this);
                // Recorded so that disposing this bridge also disposes the frame's bridge.
                _ownedIFrameHostObjects.Add(protectedFrameBridge);

                frame.Destroyed += (s, args) =>
                {
                    // The child is disposed before it is removed, so its clients are released even
                    // if removal happens later.
                    protectedFrameBridge.Dispose();
                    lock (_ownedHostObjectsLock)
                    {
                        _ownedIFrameHostObjects.Remove(protectedFrameBridge);
                    }
                };

                // Uses the same name as the top-level object, so script inside the frame reaches
                // its own bridge through the same API.
                frame.AddHostObjectToScript("GarmeVan", protectedFrameBridge, new[] { "CoreWebView2.FrameId" });
            }
        }

        /// <summary>
        /// opens this bridge for javascript access given the correct password
        /// </summary>
        public GarmeVanEdgeBridge Unlock(string password)
        {
            // A wrong password returns null and creates or records nothing.
            if (password != _password)
                return null;

            lock (_ownedHostObjectsLock)
            {
                var result = new GarmeVanEdgeBridge(this);
                // Tracked so Dispose can release it, which disposes its MessageClientFactory and
                // every proxy created there.
                _ownedHostObjects.Add(result);
                return result;
            }
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        internal System.Windows.Forms.Form HostForm
        {
            get
            {
                // MessageClientFactory uses this form's BeginInvoke to run proxy callbacks on the
                // form's thread.
                return _form;
            }

            set
            {
                _form = value;
            }
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        internal ITab Tab
        {
            get
            {
                return _garmeVanTab;
            }
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        internal Task InitializeWebViewAsync(WebView2.CoreWebView2 webview2Core, WebView2Globals globals)
        {
            // The object is added first, and the file queued next receives the password, so that
            // file's code can call Unlock.
            webview2Core.AddHostObjectToScript("GarmeVan", this);
            return WebView2Extensions.AddFileToExecuteOnDocumentCreatedAsync(webview2Core, globals.InitializationFilePath,
                new Dictionary<string, object> { { "garmevanEdgeBridgePassword", _password } });
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public void Dispose()
        {
            lock (_ownedHostObjectsLock)
            {
                // Frame bridges go first, then this bridge's own unlocked bridges; both lists are
                // cleared so a second Dispose finds nothing left.
                foreach (var iframeHostObject in _ownedIFrameHostObjects)
                    iframeHostObject.Dispose();
                _ownedIFrameHostObjects.Clear();

                foreach (var hostObject in _ownedHostObjects)
                    hostObject.Dispose();
                _ownedHostObjects.Clear();
            }
        }

        private void _frame_FrameCreated(object sender, WebView2.CoreWebView2FrameCreatedEventArgs e)
        {
            var frame = e.Frame;
            lock (_ownedHostObjectsLock)
            {
                var protectedFrameBridge = new ProtectedBridge(frame, this);
                _ownedIFrameHostObjects.Add(protectedFrameBridge);

                frame.Destroyed += (s, args) =>
                {
                    protectedFrameBridge.Dispose();
                    lock (_ownedHostObjectsLock)
                    {
                        _ownedIFrameHostObjects.Remove(protectedFrameBridge);
                    }
                };

                // Same steps as the top-level handler, applied to a frame created inside another
                // frame.
                frame.AddHostObjectToScript("GarmeVan", protectedFrameBridge, new[] { "CoreWebView2.FrameId" });
            }
        }
    }
}
