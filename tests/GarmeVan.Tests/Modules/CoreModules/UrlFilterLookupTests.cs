using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.BasicAuthenticationAutomations;
using GarmeVan.Modules.Contracts.ObjectModelAccess;
using GarmeVan.Modules.Contracts.WebPageAutomations;
using Xunit;
using BasicAuthentication = GarmeVan.Modules.Contracts.BasicAuthenticationAutomations.Automation;
using WebPageAutomation = GarmeVan.Modules.Contracts.WebPageAutomations.Automation;

namespace GarmeVan.Tests.Modules.CoreModules
{
    public class UrlFilterLookupTests
    {
        [Fact] // object-model access, basic-authentication and page automations answer by the first matching filter
        public void FilterLookupsAnswerByUrl()
        {
            using var host = new GarmeVan.Tests.Runtime.RuntimeHost();
            var access = host.Container.Resolve<IObjectModelAccess>();
            var trusted = new ObjectModelUrlFilter { Filter = new UrlFilter { Host = "trusted.example" }, HasAccess = true };
            access.AddFilter(trusted);
            Assert.True(access.MustGrantAccess("https://trusted.example/page"));
            Assert.False(access.MustGrantAccess("https://other.example/page"));
            access.RemoveFilter(trusted);
            Assert.False(access.MustGrantAccess("https://trusted.example/page"));

            var logins = host.Container.Resolve<IBasicAuthenticationAutomations>();
            logins.AddAutomation(new BasicAuthentication { UserName = "kiosk", Filter = new UrlFilter { Host = "intranet.example" } });
            Assert.Equal("kiosk", logins.GetAutomation("https://intranet.example/").UserName);
            Assert.Null(logins.GetAutomation("not a url"));

            var pages = host.Container.Resolve<IWebPageAutomations>();
            pages.AddAutomation(new WebPageAutomation { Name = "fill", Filters = new[] { new UrlFilter { Host = "shop.example" } } });
            Assert.Single(pages.GetAutomations("https://shop.example/cart"));
            Assert.Empty(pages.GetAutomations("https://other.example/"));
        }
    }
}
