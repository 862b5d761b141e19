using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Castle.DynamicProxy;
using GarmeVan.Configuration;
using KeyboardDriverKeyBlockingCombination = GarmeVan.Modules.Contracts.Input.KeyboardDriverKeyBlockingCombination;
using ModifierUsageType = GarmeVan.Modules.Contracts.Input.ModifierUsageType;
using VirtualKey = GarmeVan.Common.VirtualKey;
using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Contracts.Network;
using GarmeVan.Modules.Contracts.Plugins;
using GarmeVan.Modules.Contracts.WebFilter;
using GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification;
using GarmeVan.Modules.Contracts.Windows;
using JsonRPC;
using JsonRPC.Reflection;
using JsonRPC.Windows.NetPipes;
using Xunit;

namespace GarmeVan.Tests.GarmeVanModulesContracts
{
    public class ContractsTests
    {
        // Every named [RPC] contract yields its type info and a client proxy, as MessageClient.GetProxy<I…>() needs.
        [Fact]
        public void EveryRpcContractYieldsTypeInfoAndProxy()
        {
            var contracts = typeof(IPlugins).Assembly.GetTypes()
                .Where(t => t.IsInterface && !t.IsGenericTypeDefinition && t.GetCustomAttribute<RPCAttribute>(false)?.Name != null)
                .ToArray();
            Assert.True(contracts.Length > 100);
            using (var client = NetPipeClient.MessageClient("GarmeVan.Tests.Contracts." + Guid.NewGuid().ToString("N"), "tests"))
            {
                var getProxy = typeof(MessageClient).GetMethod(nameof(MessageClient.GetProxy));
                foreach (var contract in contracts)
                {
                    Assert.True(RPCTypeInfoDatabase.Get(contract) != null, contract.FullName);
                    Assert.IsAssignableFrom(contract, getProxy.MakeGenericMethod(contract).Invoke(client, new object[] { RPCTypeInfoDatabase.Get(contract).IsElement ? contract.FullName : null }));
                }
            }
        }

        // The data a remote caller fetches for a user holds its name, but neither its password nor its password key.
        [Fact]
        public void UserDataSentToCallersHoldsNoPassword()
        {
            var user = new GarmeVan.Modules.Users.User(new MessageHandler(), "anna", "pw", null);
            var names = RPCTypeInfoDatabase.Get(user.GetType()).FetchCachableData(user, false).Select(d => d.Name).ToArray();
            Assert.Contains("name", names);
            Assert.DoesNotContain("password", names);
            Assert.DoesNotContain("encryptedPassword", names);
        }

        // A key input matches the filter with the same key, modifiers and direction.
        [Fact]
        public void KeyFilterMatchesSameKeyModifiersAndDirection()
        {
            var filter = new KeyFilter { VirtualKey = VirtualKey.Tab, Ctrl = true, Shift = true, IsKeyDown = true };
            Assert.True(filter.IsMatching(new KeyInput(VirtualKey.Tab, 0, '\0', false, true, true, true)));
            Assert.False(filter.IsMatching(new KeyInput(VirtualKey.Tab, 0, '\0', false, true, true, false)));
            Assert.False(filter.IsMatching(new KeyInput(VirtualKey.Tab, 0, '\0', true, true, true, true)));
            Assert.Equal("CTRL+SHIFT+Tab+DOWN", filter.ToString());
        }

        // A driver combination such as Alt+Tab (other modifiers unused) is forbidden while Alt and the key are down.
        [Fact]
        public void DriverCombinationWithOneModifierIsForbidden()
        {
            var altTab = new KeyboardDriverKeyBlockingCombination { VirtualKeyCode = VirtualKey.Tab, Alt = ModifierUsageType.Both };
            Assert.True(altTab.IsActive);
            Assert.True(altTab.IsForbidden(alt: true, win: false, ctrl: false, shift: false, scanCode: true));
            Assert.False(altTab.IsForbidden(alt: false, win: false, ctrl: false, shift: false, scanCode: true));
            Assert.False(altTab.IsForbidden(alt: true, win: false, ctrl: false, shift: false, scanCode: false));
            Assert.False(new KeyboardDriverKeyBlockingCombination().IsForbidden(true, true, true, true, true));
        }

        // A URL filter matches after its values are expanded.
        [Fact]
        public void UrlBlockFilterMatchesAfterExpansion()
        {
            var filter = new UrlBlockFilter { Block = true, Filter = new UrlFilter { Host = "%SITE%", Path = "/docs/" } };
            filter.EnsureState(v => v.Replace("%SITE%", "example.org"));
            Assert.True(filter.IsMatching(new Uri("http://example.org/docs/a.html")));
            Assert.False(filter.IsMatching(new Uri("http://example.org/other")));
            Assert.False(filter.IsMatching(new Uri("http://other.org/docs/a.html")));
        }

        [Fact]
        public void ClassifierPrefersForbiddingThenAllowingMatch()
        {
            var allow = new Match("db", "news", "c", true, false, false);
            var forbid = new Match("db", "games", "c", false, true, false);
            var classifier = new Classifier();
            Assert.Same(forbid, classifier.Classify(new[] { allow, forbid }).Match);
            Assert.False(classifier.Classify(new[] { allow, forbid }).IsAccessAllowed);
            Assert.Same(allow, classifier.Classify(new[] { new Match("db", "x", "c", false, false, false), allow }).Match);
            var none = classifier.Classify(new Match[0]);
            Assert.True(none.IsAccessAllowed);
            Assert.Null(none.Match);
        }

        // A window matches on class, title and its child windows.
        [Fact]
        public void WindowFilterMatchesClassTitleAndChildren()
        {
            var child = FakeWindow("Button", "OK");
            var window = FakeWindow("Notepad", "report.txt - Notepad");
            var children = new Children(window, child);
            var filter = new WindowFilter { Class = "Notepad", Title = "*report*" };
            Assert.True(filter.IsMatching(window, children));
            Assert.False(new WindowFilter { Class = "Notepad", Title = "*invoice*" }.IsMatching(window, children));

            filter.ChildWindows = new ChildWindowFilter { Filters = new[] { new WindowFilter { Class = "Button", Title = "Cancel" } } };
            Assert.False(filter.IsMatching(window, children));
            filter.ChildWindows = new ChildWindowFilter { Filters = new[] { new WindowFilter { Class = "Button", Title = "OK" } } };
            Assert.True(filter.IsMatching(window, children));
        }

        // Control id: the test reaches user32 (the host), absent here.
        [Fact]
        public void WindowFilterControlIdAsksUser32()
        {
            var window = FakeWindow("Button", "OK");
            Assert.ThrowsAny<Exception>(() => new WindowFilter { ControlId = 1 }.IsMatching(window, new Children(window)));
        }

        // A response keeps the headers and content of the web response it is made from (HTTP's own
        // members are read from Mono's HttpWebResponse, which lacks IsMutuallyAuthenticated: a file response here).
        [Fact]
        public void NetworkResponseKeepsWebResponse()
        {
            var file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            try
            {
                using (var webResponse = WebRequest.Create(new Uri(file)).GetResponse())
                {
                    var response = new NetworkResponse(webResponse, new byte[] { 1, 2, 3 });
                    Assert.Equal(3, response.ContentLength);
                    Assert.Equal(new[] { "3" }, response.Headers["Content-Length"].Values);
                    Assert.Equal(new byte[] { 1, 2, 3 }, response.BufferContent);
                }
                var cookies = NetworkResponse.ToCookies(new CookieCollection { new Cookie("session", "abc", "/", "example.org") });
                Assert.Equal("abc", cookies.Single(c => c.Name == "session").Value);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        private sealed class Children : IChildWindowEnumerator
        {
            private readonly IWindow parent;
            private readonly IWindow[] children;
            public Children(IWindow parent, params IWindow[] children) { this.parent = parent; this.children = children; }
            public List<IWindow> EnumerateChildren(IWindow window) => window == parent ? children.ToList() : new List<IWindow>();
        }

        /// <summary>An <see cref="IWindow"/> answering Class and Title (what 006's Window reads from the OS); other members default.</summary>
        private static IWindow FakeWindow(string windowClass, string title) =>
            new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IWindow>(new WindowValues(windowClass, title));

        private sealed class WindowValues : IInterceptor
        {
            private readonly string windowClass, title;
            public WindowValues(string windowClass, string title) { this.windowClass = windowClass; this.title = title; }

            public void Intercept(IInvocation invocation)
            {
                var name = invocation.Method.Name;
                var type = invocation.Method.ReturnType;
                invocation.ReturnValue = name == "get_Class" ? windowClass : name == "get_Title" ? title
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
