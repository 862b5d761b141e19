using System;
using System.Collections.Generic;
using WebView2 = Microsoft.Web.WebView2.Core;

namespace GarmeVan.Modules.Browsers.Edge.HostObjects
{
    public partial class ProtectedBridge
    {
        /// <summary>The bridge of a tab's page: a new password, handed to the page's initialization script only.</summary>
        internal ProtectedBridge(WebView2.CoreWebView2 webView, WebViewTab tab, System.Windows.Forms.Form form)
        {
            this.webView = webView;
            _garmeVanTab = tab;
            _form = form;
            _password = Guid.NewGuid().ToString("N");
            _ownedHostObjectsLock = new object();
            _ownedHostObjects = new List<GarmeVanEdgeBridge>();
            _ownedIFrameHostObjects = new List<ProtectedBridge>();
            webView.FrameCreated += _webview2Core_FrameCreated;
        }

        /// <summary>The bridge of a frame: its page's tab, form and password.</summary>
        internal ProtectedBridge(WebView2.CoreWebView2Frame frame, ProtectedBridge parent)
        {
            this.frame = frame;
            webView = parent.webView;
            _garmeVanTab = parent._garmeVanTab;
            _form = parent._form;
            _password = parent._password;
            _ownedHostObjectsLock = new object();
            _ownedHostObjects = new List<GarmeVanEdgeBridge>();
            _ownedIFrameHostObjects = new List<ProtectedBridge>();
            frame.FrameCreated += _frame_FrameCreated;
        }
    }
}
