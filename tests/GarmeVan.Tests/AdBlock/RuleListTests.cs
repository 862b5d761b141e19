using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GarmeVan.Adblock.Common;
using GarmeVan.Adblock.Rules;
using Xunit;

namespace GarmeVan.Tests.AdBlock
{
    public class RuleListTests
    {
        private static RuleList Load(string text) => new RuleList(new MemoryStream(Encoding.UTF8.GetBytes(text)));

        private static string[] Blocked(RuleList list, string page, string request, bool thirdParty = false) =>
            list.FindBlockRules(new BlockRuleRequest(new Uri(page), new Uri(request), ResourceType.Script, thirdParty))
                .Select(r => r.OriginalLine).ToArray();

        [Fact]
        public void LoadsHeaderAndRulesSkippingCommentsAndBlankLines()
        {
            var list = Load("[Adblock Plus 2.0]\n! Title: X\n! Expires: 4 days\n! note\n\n|http://ads.example^\nnews.example##.ad\n");

            Assert.Equal("X", list.Title);
            Assert.Equal(TimeSpan.FromDays(4), list.Expires);
            Assert.Single(list.BlockingRules);
            Assert.Single(list.ContentFilterRules);
            Assert.Empty(Blocked(list, "http://news.example/", "http://other.example/a.js"));
        }

        [Fact]
        public void BlocksMatchingRequestUnlessExcepted()
        {
            var list = Load("|http://ads.example^\n@@|http://ads.example/ok\n");

            Assert.Equal(new[] { "|http://ads.example^" }, Blocked(list, "http://news.example/", "http://ads.example/x.js"));
            Assert.Empty(Blocked(list, "http://news.example/", "http://ads.example/ok.js"));
        }

        [Theory]
        [InlineData("x.js$domain=news.example", "http://news.example/", "http://cdn.example/x.js", false, true)]
        [InlineData("x.js$domain=news.example", "http://else.example/", "http://news.example/x.js", false, false)]
        [InlineData("/track\\.js\\?id=/", "http://news.example/", "http://cdn.example/track.js?id=1", false, true)]
        [InlineData("x.js$third-party", "http://news.example/", "http://news.example/x.js", false, false)]
        [InlineData("x.js$third-party", "http://news.example/", "http://cdn.example/x.js", true, true)]
        [InlineData("x.js$~xmlhttprequest", "http://news.example/", "http://cdn.example/x.js", false, true)]
        [InlineData("x.js$~script", "http://news.example/", "http://cdn.example/x.js", false, false)]
        public void RuleOptionsDecideBlocking(string rule, string page, string request, bool thirdParty, bool blocked)
        {
            Assert.Equal(blocked, Blocked(Load(rule), page, request, thirdParty).Length == 1);
        }

        [Fact] // '=' after a flag option was never stepped past, so reading the options spun forever
        public void FlagOptionFollowedByEqualsSignDoesNotHang()
        {
            var load = Task.Run(() => Load("x.js$script=1\n"));

            Assert.True(load.Wait(TimeSpan.FromSeconds(10)));
            Assert.Single(Blocked(load.Result, "http://news.example/", "http://cdn.example/x.js"));
        }

        [Fact] // a rule without $sitekey= matched no request that carried a sitekey
        public void RuleWithoutSiteKeyBlocksRequestWithSiteKey()
        {
            var request = new BlockRuleRequest(new Uri("http://news.example/"), new Uri("http://cdn.example/x.js"), ResourceType.Script) { SiteKey = "key1" };

            Assert.Single(Load("x.js\n").FindBlockRules(request));
        }

        [Theory]
        [InlineData("ads^", "http://cdn.example/adsx/", false)]
        [InlineData("ads^", "http://adserver.test/ads/", true)]
        [InlineData("ads^", "http://x.test/adsx/ads/", true)]
        [InlineData("ads^", "http://x.test/adsx/1", false)]
        [InlineData("|http://popup.example/", "https://popup.example/x", false)]
        [InlineData("swf|", "http://cdn.example/swf/movie.swf", true)]
        public void UrlPatternsHonourSeparatorsAndAnchors(string rule, string request, bool blocked)
        {
            Assert.Equal(blocked, Blocked(Load(rule), "http://news.example/", request).Length == 1);
        }

        [Fact]
        public void HidingRulesForPageHonourExceptions()
        {
            var list = Load("news.example##.ad\nnews.example##.ad2\nnews.example#@#.ad2\nnews.example#?#.emu\n##.gen\n@@|http://plain.example^$elemhide\n");
            Func<string, string[]> hide = page => list.FindContentFilterRules(new ContentFilterRuleRequest(new Uri(page))).Select(r => r.Body).ToArray();

            Assert.Equal(new[] { ".ad", ".emu", ".gen" }, hide("http://news.example/a"));
            Assert.Equal(new[] { ".gen" }, hide("http://other.example/"));
            Assert.Empty(hide("http://plain.example/"));
        }

        [Fact] // an exception for an id selector (#@##ad) was read as a hiding rule: the ## inside it was the marker found
        public void HidingExceptionForIdSelectorApplies()
        {
            var list = Load("news.example###ad\nnews.example#@##ad\n");

            Assert.Empty(list.FindContentFilterRules(new ContentFilterRuleRequest(new Uri("http://news.example/"))));
        }

        [Fact]
        public void ScannerMatchesWildcardPattern()
        {
            var scanner = new UrlTextScanner("/ads/*.js", true);

            Assert.True(scanner.IsMatch("http://cdn.example/ADS/banner.js"));
            Assert.False(scanner.IsMatch("http://cdn.example/ads/banner.css"));
        }
    }
}
