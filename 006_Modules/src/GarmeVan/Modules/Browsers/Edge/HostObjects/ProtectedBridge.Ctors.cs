using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using GarmeVan.Modules.Contracts.Browsers;
using WebView2 = Microsoft.Web.WebView2.Core;

namespace GarmeVan.Modules.Browsers.Edge.HostObjects
{
    public partial class ProtectedBridge
    {
        /// <summary>The bridge of a tab's page: a fresh password the page's start-up script hands back to unlock it.</summary>
        internal ProtectedBridge(WebView2.CoreWebView2 webView, ITab tab, System.Windows.Forms.Form form)
        {
            this.webView = webView;
            _garmeVanTab = tab;
            _form = form;
            var secret = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(secret);
            _password = Convert.ToBase64String(secret);
            _ownedHostObjectsLock = new object();
            _ownedHostObjects = new List<GarmeVanEdgeBridge>();
            _ownedIFrameHostObjects = new List<ProtectedBridge>();
            webView.FrameCreated += _webview2Core_FrameCreated;
        }

        /// <summary>The bridge of an iframe, sharing its parent's tab, form and password.</summary>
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
