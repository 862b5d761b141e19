using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Contracts.Users;
using GarmeVan.Modules.Contracts.WebFilter;
using GarmeVan.Modules.WebFilter;
using Xunit;

namespace GarmeVan.Tests.Modules.WebFilter
{
    public class WebFilterTests
    {
        // The runtime's container (ModulesHost) with the users module; the dialogs and the browser helper are WPF and
        // browser hosts (fakes).
        private static ModulesHost CreateHost(GarmeVanConfig config, out HostFake<IDialogs> dialogs)
        {
            var host = new ModulesHost(config);
            host.Container.RegisterInstance<IContainer>(host.Container);
            host.Module<IUsers, GarmeVan.Modules.Users.Users>();
            dialogs = HostFake<IDialogs>.New(out var dialogsProxy);
            host.Container.RegisterInstance(dialogsProxy);
            HostFake<IBrowserHelper>.New(out var browserHelper);
            host.Container.RegisterInstance(browserHelper);
            return host;
        }

        private static GarmeVanConfig UrlFilterConfig(bool enabled, UrlFilter[] granted, UrlFilter[] denied) => new GarmeVanConfig
        {
            WebFilter = new WebFilterConfig { UrlFilter = new UrlFilterConfig
            {
                Enabled = enabled,
                DefaultBehavior = FilterBehavior.RestrictedBrowsing,
                GrantedUrls = granted,
                DeniedUrls = denied,
                GrantedForUsersUrls = new UrlFilterUserUrlConfig[0],
            } },
        };

        [Fact]
        public void UrlBlocker_RestrictedBrowsing_BlocksAllButGrantedUrls()
        {
            var config = UrlFilterConfig(true, new[] { new UrlFilter { Url = "https://allowed.example/*" } }, new[] { new UrlFilter { Url = "https://allowed.example/private/*", Priority = 1 } });
            using var host = CreateHost(config, out _);
            var blocker = (UrlBlocker)host.Module<IUrlBlocker, UrlBlocker>();

            blocker.Initialize();

            Assert.False(blocker.MustBlockUrl("https://allowed.example/page"));
            Assert.True(blocker.MustBlockUrl("https://other.example/"));
            Assert.True(blocker.MustBlockUrl("https://allowed.example/private/x"));
        }

        [Fact]
        public void UrlBlocker_Disabled_BlocksNothing()
        {
            var config = UrlFilterConfig(false, new UrlFilter[0], new UrlFilter[0]);
            using var host = CreateHost(config, out _);
            var blocker = (UrlBlocker)host.Module<IUrlBlocker, UrlBlocker>();

            blocker.Initialize();

            Assert.False(blocker.MustBlockUrl("https://any.example/"));
        }

        [Fact]
        public void SchemeBlocker_DenyByDefault_AllowsListedSchemeAndShowsDialogOnBlock()
        {
            var config = new GarmeVanConfig { WebFilter = new WebFilterConfig { SchemeFilter = new SchemeFilterConfig
            {
                Enabled = true,
                DefaultBehavior = FilterBehavior.Deny,
                ShowBlockDialog = true,
                Schemes = new[] { new SchemeFilterSchemeConfig { Scheme = "mailto", Block = false } },
            } } };
            using var host = CreateHost(config, out var dialogs);
            var blocker = (SchemeBlocker)host.Module<ISchemeBlocker, SchemeBlocker>();
            string blockedScheme = null;
            blocker.SchemeBlocked += (url, scheme, filter, tab) => blockedScheme = scheme;

            blocker.Initialize();

            Assert.False(blocker.MustBlockUrl("mailto:someone@example.org"));
            Assert.True(blocker.MustBlockUrl("ftp://files.example/"));
            blocker.FireSchemeBlocked("ftp://files.example/", null);
            Assert.Equal("ftp", blockedScheme);
            Assert.Single(dialogs.Calls, c => c.Name == nameof(IDialogs.ShowForbidden));
        }

        [Fact]
        public void GenericUrlFilterHelper_ReturnsFirstMatchingFilter()
        {
            using var host = CreateHost(new GarmeVanConfig(), out _);
            var helper = host.Module<IGenericUrlFilterHelper, GenericUrlFilterHelper>();
            var filters = new[]
            {
                new UrlFilter { Url = "https://a.example/*" },
                new UrlFilter { Url = "https://b.example/*" },
                new UrlFilter { Url = "https://*.example/*" },
            };

            Assert.Equal(1, helper.GetUrlFilterIndex("https://b.example/x", filters));
            Assert.Equal(-1, helper.GetUrlFilterIndex("https://b.other/x", filters));
        }
    }
}
