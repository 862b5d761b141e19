/*
 * Decides whether typed text is a search term or an address, turns a partial address into a full
 * URL, and finds which http/https and www/no-www form of an address answers a HEAD request.
 * GuessRespondingUrlAsync passes the parsed address to GuessRespondingUriAsync. That method drops
 * the one form the address already has from the static rule table and probes the other three
 * through RespondsAsync, either all at once or one after another. Each probe ends in
 * RequestSucceededAsync, which turns any failure or timeout into false. The rule table is shared,
 * read-only state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Browsers;

namespace GarmeVan.Modules.Browsers
{
    public class UrlGuesser : IUrlGuesser
    {
        public bool IsSearchTerm(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false; // no URI!
            }

            Uri uri;

            // Text that already parses as an absolute URI, such as one with a scheme, is taken as
            // an address.
            if (Uri.TryCreate(value, UriKind.Absolute, out uri))
            {
                return false;
            }

            if (!Uri.TryCreate("http://" + value, UriKind.Absolute, out uri))
            {
                // URL is not a valid URL with default http
                return true;
            }

            if (uri.Host.ToLower() == "localhost")
            {
                return false;
            }

            // Text with an explicit port after the host is taken as an address even when the host
            // has no dot.
            if (!uri.IsDefaultPort)
            {
                return false;
            }

            return !uri.Host.Contains(".");
        }

        /// <summary>
        /// A relative or unparsable url makes the Uri constructor throw, and the catch then returns
        /// null. Null also comes back when no other form responds.
        /// </summary>
        public async Task<string> GuessRespondingUrlAsync(string url, SmartUrlGuessStrategy smartUrlGuessStrategy)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            try
            {
                var uri = await GuessRespondingUriAsync(new Uri(url), smartUrlGuessStrategy).ConfigureAwait(false);

                return uri?.ToString();
            }
            catch
            {
                return null;
            }
        }

        private static async Task<Uri> GuessRespondingUriAsync(Uri uri, SmartUrlGuessStrategy smartUrlGuessStrategy)
        {
            // needed to determine existing protocol and hostname and create versions with / without www
            // default port is required to not supply https for sites that use custom ports
            if (uri.IsDefaultPort)
            {
                // check if uri is https or http given
                var isHttps = uri.Scheme.Equals("https", StringComparison.InvariantCultureIgnoreCase);
                var isHttp = uri.Scheme.Equals("http", StringComparison.InvariantCultureIgnoreCase);

                if (!isHttp && !isHttps)
                {
                    return null;
                }

                var hasWww = uri.Host.StartsWith("www.", StringComparison.InvariantCultureIgnoreCase);

                var rulesToCheck = UseHttpsAndWwwRules.Where(r => r.AddWww != hasWww
                                                                 || r.UseHttps != isHttps).ToArray();

                switch (smartUrlGuessStrategy)
                {
                    case SmartUrlGuessStrategy.Parallel:
                        // The three indexes are safe because the filter always leaves three rules.
                        // The requests still running after the first success are not cancelled.
                        return await FirstResponseAsync(new[]
                        {
                            RespondsAsync(rulesToCheck[0], uri),
                            RespondsAsync(rulesToCheck[1], uri),
                            RespondsAsync(rulesToCheck[2], uri)
                        }).ConfigureAwait(false);
                    case SmartUrlGuessStrategy.Serial:

                        for (var i = 0; i < rulesToCheck.Length; i++)
                        {
                            var rule = rulesToCheck[i];
                            var ruleResult = await RespondsAsync(rule, uri).ConfigureAwait(false);
                            if (ruleResult != null)
                            {
                                return ruleResult;
                            }
                        }

                        return null;
                    default:
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first task to finish with a non-null Uri. Faulted or null results are
        /// dropped and the wait repeats, and null is returned once every task has failed.
        /// </summary>
        private static async Task<Uri> FirstResponseAsync(Task<Uri>[] tasks)
        {
            var pending = new List<Task<Uri>>(tasks);

            while (pending.Count != 0)
            {
                var finished = await Task.WhenAny(pending).ConfigureAwait(false);

                if (finished.IsFaulted || finished.GetAwaiter().GetResult() == null)
                {
                    pending.Remove(finished);
                }
                else
                {
                    return finished.GetAwaiter().GetResult();
                }
            }

            return null;
        }

        private static async Task<Uri> RespondsAsync(GuessRule rule, Uri uri)
        {
            var hasWww = uri.Host.StartsWith("www.", StringComparison.InvariantCultureIgnoreCase);

            // The port is set together with the scheme so that switching protocol also moves to
            // that protocol's default port, 443 or 80.
            var builder = new UriBuilder(uri)
                          {
                              Scheme = rule.UseHttps ? "https" : "http",
                              Port = rule.UseHttps ? 443 : 80
                          };

            if (hasWww && !rule.AddWww)
            {
                builder.Host = builder.Host.Substring(4);
            }
            else if (!hasWww && rule.AddWww)
            {
                builder.Host = "www." + builder.Host;
            }

            var checkUri = builder.Uri;

            var ruleResult = await RequestSucceededAsync(checkUri).ConfigureAwait(false);

            if (ruleResult)
            {
                return checkUri;
            }

            return null;
        }

        /// <summary>
        /// Any exception, including an error status that GetResponseAsync reports as a
        /// WebException, counts as no response.
        /// </summary>
        private static async Task<bool> RequestSucceededAsync(Uri uri)
        {
            try
            {
                var request = (HttpWebRequest) WebRequest.Create(uri);
                request.Timeout = 2000;
                request.Method = "HEAD"; // to only retrieve headers and not whole request!

                var responseTask = request.GetResponseAsync();

                // The response is raced against a delay of the same 2000 ms, and the request is
                // aborted if the delay wins.
                if (await Task.WhenAny(responseTask, Task.Delay(request.Timeout)).ConfigureAwait(false) != responseTask)
                {
                    request.Abort();
                    return false;
                }

                // The response is disposed here to release its connection. Reaching this point
                // alone means success.
                using (await responseTask.ConfigureAwait(false))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The order here sets the probe order in Serial mode. The constructor takes addWww first,
        /// so the second entry means www over plain http.
        /// </summary>
        private static readonly GuessRule[] UseHttpsAndWwwRules =
        {
            new GuessRule(true, true),
            new GuessRule(false, true),
            new GuessRule(true, false),
            new GuessRule(false, false)
        };

        private sealed class GuessRule
        {
            public readonly bool UseHttps;
            public readonly bool AddWww;

            public GuessRule(bool addWww, bool useHttps)
            {
                AddWww = addWww;
                UseHttps = useHttps;
            }

            public override string ToString()
            {
                return $"AddWww:{AddWww} UseHttps: {UseHttps}";
            }
        }

        public string Guess(string url, bool preferWww, bool preferHttps)
        {
            if (string.IsNullOrEmpty(url))
            {
                return "about:blank";
            }

            url = url.IndexOf("://", StringComparison.InvariantCultureIgnoreCase) < 0
                ? "http" + (preferHttps ? "s" : string.Empty) + "://" + url
                : url;

            if (!preferWww)
            {
                return url;
            }

            try
            {
                var builder = new UriBuilder(new Uri(url));

                if (!builder.Host.StartsWith("www.", StringComparison.InvariantCultureIgnoreCase))
                {
                    builder.Host = "www." + builder.Host;
                }

                url = builder.ToString();
            }
            catch
            {
            }

            return url;
        }
    }
}
