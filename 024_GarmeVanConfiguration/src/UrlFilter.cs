/*
 * Holds one URL pattern, either as a single whole-URL pattern or as separate scheme, host, port,
 * path, query, fragment and authority patterns, and tests Uri values against it. EnsureState first
 * expands the pattern strings through a caller-supplied function and normalizes the URL and path,
 * once per instance. IsMatching then gets a TextScanner for each pattern through the private
 * Scanner properties and requires every non-null one to match. Equality compares the eight pattern
 * strings.
 */
using System;
using System.Globalization;
using GarmeVan.Common;
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    public class UrlFilter : IEquatable<UrlFilter>, IUrlFilter, IEquatable<IUrlFilter>
    {
        #region Fields

        /// <summary>
        /// Set under the lock on the first EnsureState call, so any later call returns at once,
        /// even with a different expander.
        /// </summary>
        private bool _ensureStateCalled;

        /// <summary>
        /// One scanner slot per pattern property, each passed by reference to
        /// TextScanner.EnsureScanner from the matching Scanner property below.
        /// </summary>
        private TextScanner _mAuthority;
        private TextScanner _mFragment;
        private TextScanner _mHost;
        private TextScanner _mPath;
        private TextScanner _mPort;
        private TextScanner _mQuery;
        private TextScanner _mScheme;
        private TextScanner _mUrl;

        #endregion

        #region Properties

        /// <summary>
        /// True when at least one of the eight pattern strings is set; Priority plays no part.
        /// </summary>
        public bool IsValid
        {
            get { return Url != null || Scheme != null || Host != null || Path != null || Query != null || Authority != null || Port != null || Fragment != null; }
        }

        public string Authority { get; set; }

        public string Fragment { get; set; }

        public string Host { get; set; }

        public string Path { get; set; }

        public string Port { get; set; }

        public long Priority { get; set; }

        public string Query { get; set; }

        public string Scheme { get; set; }

        public string Url { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// An IUrlFilter that is not a UrlFilter becomes null here and so compares unequal.
        /// </summary>
        public bool Equals(IUrlFilter other)
        {
            return Equals(other as UrlFilter);
        }

        public bool Equals(UrlFilter other)
        {
            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if (other == null)
            {
                return false;
            }

            // Priority is left out, so two filters that differ only in priority are equal; the ==
            // comparisons are ordinal and case-sensitive.
            return Url == other.Url && Scheme == other.Scheme && Host == other.Host &&
                   Path == other.Path && Query == other.Query && Authority == other.Authority &&
                   Port == other.Port && Fragment == other.Fragment;
        }

        public bool IsMatching(Uri uri)
        {
            // A whole-URL pattern takes precedence: only it is tested against uri.ToString(), and
            // the part patterns are ignored.
            if (ScannerUrl != null)
            {
                return ScannerUrl.IsMatch(uri.ToString());
            }

            if (ScannerScheme != null && ScannerScheme.IsMatch(uri.Scheme) == false)
            {
                return false;
            }

            if (ScannerHost != null && ScannerHost.IsMatch(uri.Host) == false)
            {
                return false;
            }

            // The port is compared as an invariant-culture decimal string, so an http Uri with no
            // explicit port is matched as "80".
            if (ScannerPort != null && ScannerPort.IsMatch(uri.Port.ToString(CultureInfo.InvariantCulture)) == false)
            {
                return false;
            }

            if (ScannerPath != null)
            {
                // For file Uris a slash is prefixed, so an AbsolutePath of "/C:/dir/" is matched
                // as "//C:/dir/".
                var path = uri.IsFile ? "/" + uri.AbsolutePath : uri.AbsolutePath;

                if (ScannerPath.IsMatch(path) == false)
                {
                    return false;
                }
            }

            // The leading '?' of the query, and below the '#' of the fragment, are stripped, so
            // those patterns are written without them.
            if (ScannerQuery != null && ScannerQuery.IsMatch(uri.Query.TrimStart("?".ToCharArray())) == false)
            {
                return false;
            }

            if (ScannerFragment != null && ScannerFragment.IsMatch(uri.Fragment.TrimStart("#".ToCharArray())) == false)
            {
                return false;
            }

            if (ScannerAuthority != null && ScannerAuthority.IsMatch(uri.Authority) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expands every pattern except Port. Url is handled first, and Scheme is expanded before
        /// the path because path normalization checks the expanded scheme.
        /// </summary>
        public void EnsureState(Func<string, string> valueExpander)
        {
            lock (this)
            {
                if (_ensureStateCalled)
                {
                    return;
                }

                _ensureStateCalled = true;

                ExpandAndMakeValid(valueExpander);

                Scheme = Expand(Scheme, valueExpander);
                ExpandSpecialCharsInPath(valueExpander);
                Fragment = Expand(Fragment, valueExpander);
                Host = Expand(Host, valueExpander);
                Query = Expand(Query, valueExpander);
                Authority = Expand(Authority, valueExpander);
            }
        }

        /// <summary>
        /// A null value stays null, so the expander is only called for patterns that are set.
        /// </summary>
        private string Expand(string value, Func<string, string> valueExpander)
        {
            return value != null ? valueExpander(value) : null;
        }

        private void ExpandAndMakeValid(Func<string, string> valueExpander)
        {
            if (Url == null)
            {
                return;
            }

            Url = Expand(Url, valueExpander);

            if (Url.StartsWith("http-ext", StringComparison.OrdinalIgnoreCase))
            {
                if (Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) == false)
                {
                    Url = "http" + Url.Substring(8);
                }

                Url = Url.Replace('\\', '/');
            }
        }

        /// <summary>
        /// Expands Path and appends TextScanner.PathSeparator. For the "filesystem" scheme
        /// (case-sensitive) it also turns backslashes into slashes and adds a leading slash, so
        /// "C:\dir" becomes "/C:/dir" plus the separator.
        /// </summary>
        private void ExpandSpecialCharsInPath(Func<string, string> valueExpander)
        {
            if (Path == null)
            {
                return;
            }

            Path = Expand(Path, valueExpander);
            Path += TextScanner.PathSeparator;

            if (Scheme == "filesystem")
            {
                Path = Path.Replace('\\', '/');

                if (Path.StartsWith("/") == false)
                {
                    Path = "/" + Path;
                }
            }

            // A path that comes out exactly "/." collapses to the separator alone.
            if (Path == "/.")
            {
                Path = TextScanner.PathSeparator;
            }
        }

        private TextScanner ScannerAuthority
        {
            get { return TextScanner.EnsureScanner(ref _mAuthority, Authority); }
        }

        private TextScanner ScannerFragment
        {
            get { return TextScanner.EnsureScanner(ref _mFragment, Fragment); }
        }

        private TextScanner ScannerHost
        {
            get { return TextScanner.EnsureScanner(ref _mHost, Host); }
        }

        private TextScanner ScannerPath
        {
            get { return TextScanner.EnsureScanner(ref _mPath, Path); }
        }

        private TextScanner ScannerPort
        {
            get { return TextScanner.EnsureScanner(ref _mPort, Port); }
        }

        private TextScanner ScannerQuery
        {
            get { return TextScanner.EnsureScanner(ref _mQuery, Query); }
        }

        private TextScanner ScannerScheme
        {
            get { return TextScanner.EnsureScanner(ref _mScheme, Scheme); }
        }

        private TextScanner ScannerUrl
        {
            get { return TextScanner.EnsureScanner(ref _mUrl, Url); }
        }
        
        #endregion
    }
}
