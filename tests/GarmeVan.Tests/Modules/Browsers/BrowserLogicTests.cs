using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using GarmeVan.Configuration;
using GarmeVan.Modules.Browsers;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.Modules.Browsers
{
    // browser helper and certificate errors, with the runtime's environment module; the dialogs are the
    // front end's, played here by a stand-in that answers each certificate box as told.
    public class BrowserLogicTests
    {
        private sealed class FrontEnd<T> : RealProxy
        {
            private readonly Func<string, object[], object> answer;

            private FrontEnd(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }

            public static T Create(Func<string, object[], object> answer) => (T)new FrontEnd<T>(answer).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        private static BrowserHelper CreateHelper() => new BrowserHelper(
            JObject.Parse("{System: {Browser: {}, Logging: {}}}").ToObject<GarmeVanConfig>(), new Devices.DevicesTests.TestLogger(),
            new GarmeVan.Modules.Environment.Environment(global::JsonRPC.JsonSerializerHelper.DefaultSerializer), null, null, null, null);

        [Fact]
        public void HelperConvertsContentUrlsAndBuildsErrorPages()
        {
            var helper = CreateHelper();
            Assert.Equal("file:///opt/kiosk/start.html", helper.ConvertPossibleContentSchemaUrl("content:///opt/kiosk/start.html"));
            Assert.Equal("file:///C:/kiosk/page.html?x=1#top", helper.ConvertPossibleContentSchemaUrl("content://C:/kiosk/page.html?x=1#top"));
            Assert.Equal("https://a.test/", helper.ConvertPossibleContentSchemaUrl("https://a.test/"));
            Assert.Equal("file:///C:/" + System.Environment.MachineName + "/page.html", helper.ConvertPossibleContentSchemaUrl("content://C:/@{ComputerName}/page.html"));

            string blocked = helper.GetErrorPageDataUri(new PageErrorData { Url = "https://blocked.test/", BlockReason = "1", ResourceType = ErrorPageUriType.MainFrame }, true);
            Assert.StartsWith(BrowserHelper.InternalGarmeVanEdgeErrors, blocked);
            Assert.Contains("originalUrl=" + Uri.EscapeDataString("https://blocked.test/"), blocked);
            Assert.Equal("https://blocked.test/", helper.GetOriginalUrlFromInternalUrl(blocked));
            Assert.Equal(string.Empty, helper.GetErrorPageDataUri(new PageErrorData { Url = "https://a.test/" }, true));
        }

        [Fact] // the error pages carry the original URL escaped once; it comes back with its own escapes
        public void ErrorPagesGiveBackTheOriginalUrlAsItWas()
        {
            var helper = CreateHelper();
            const string url = "https://a.test/search?q=50%25%20off";
            Assert.Equal(url, helper.GetOriginalUrlFromInternalUrl(helper.GetErrorPageDataUri(new PageErrorData { Url = url, BlockReason = "1", ResourceType = ErrorPageUriType.MainFrame }, true)));
            Assert.Equal(url, helper.GetOriginalUrlFromInternalUrl(helper.GetCertificateErrorPageDataUri(url, "ERR_CERT_DATE_INVALID", true)));
        }

        [Fact]
        public async Task CertificateErrorAsksOncePerHost()
        {
            var boxes = 0;
            DialogCloseResult answer = DialogCloseResult.Yes;
            var dialogs = FrontEnd<IDialogs>.Create((method, args) =>
            {
                boxes++;
                return FrontEnd<IMessageBox>.Create((boxMethod, boxArgs) => boxMethod == "Show" ? Task.FromResult(answer) : null);
            });
            var store = new CertificateErrorsStore(CreateHelper(), dialogs, new Devices.DevicesTests.TestLogger());

            Assert.Null(await store.HandleCertificateErrorAsync("https://a.test/1", "ERR_CERT_DATE_INVALID", true));
            Assert.Null(await store.HandleCertificateErrorAsync("https://a.test/2", "ERR_CERT_DATE_INVALID", true));
            Assert.Equal(1, boxes);

            answer = DialogCloseResult.No;
            string page = await store.HandleCertificateErrorAsync("https://b.test/", "ERR_CERT_DATE_INVALID", true);
            Assert.StartsWith(BrowserHelper.InternalGarmeVanEdgeErrors, page);
            Assert.Equal(2, boxes);

            store.TrustedHosts = new[] { "c.test" };
            Assert.Null(await store.HandleCertificateErrorAsync("https://c.test/", "ERR_CERT_DATE_INVALID", true));
            Assert.Equal(2, boxes);
        }
    }
}
