/*
 * Classifies pages and the frames inside them, caching one CacheEntry per URL string.
 * GetClassification computes the URL's domain classification lazily and resolves it through the
 * cached frame tree. AddNewSite stores a page's keyword classification and links it under its
 * parent URL, so a blocking frame makes its parent resolve as blocked. When FilterDomains or
 * FilterKeywords is off, the matching classification is null, which CacheEntry treats as no match.
 * ClearCache and setting the forbidden categories drop every cached entry.
 */
using System;
using System.Collections.Generic;
using GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification;

namespace GarmeVan.Modules.WebFilter.WebsiteClassification
{
	public class WebsiteClassificator : IDisposable
	{
		public bool FilterDomains;
		public bool FilterKeywords;

		private readonly Classifier _classifier;

		private readonly Database _database;

		/// <summary>
		/// Keyed by the exact URL string, so different spellings of one page get separate entries;
		/// it only grows until cleared.
		/// </summary>
		private readonly Dictionary<string, CacheEntry> frameClassification = new Dictionary<string, CacheEntry>();

		public WebsiteClassificator(bool filterDomains, bool filterKeywords, EncryptedDatabaseFromFile encryptedDatabaseFromFile,
			string[] forbiddenWebSiteClassificationCategories)
		{
			_database = new Database(encryptedDatabaseFromFile);
			_classifier = new Classifier();
			FilterDomains = filterDomains;
			FilterKeywords = filterKeywords;

			if (forbiddenWebSiteClassificationCategories != null)
			{
				ForbiddenWebSiteClassificationCategories = forbiddenWebSiteClassificationCategories;
			}
		}

		public string[] ForbiddenWebSiteClassificationCategories
		{
			get => _database.ForbiddenWebSiteClassificationCategories;

			set
			{
				_database.ForbiddenWebSiteClassificationCategories = value;
				// Drops the cached entries so they are computed again after the change.
				frameClassification.Clear();
			}
		}

		public string[] AllWebSiteClassificationCategories => _database.AllCategories;

		public void Dispose()
		{
			_database.Dispose();
		}

		private Classification GetKeywordClassification(Site site)
		{
			return FilterKeywords ? ClassifySite(site) : null;
		}

		private Classification GetDomainClassification(string url)
		{
			return FilterDomains ? ClassifyDomain(url) : null;
		}

		/// <summary>
		///     Returns the Classification for the given website.
		/// </summary>
		private Classification ClassifySite(Site website)
		{
			var matches = _database.Matches(website);
			var result = _classifier.Classify(matches);
			return result;
		}

		/// <summary>
		///     Returns the Classification for the hostname of the given url.
		/// </summary>
		private Classification ClassifyDomain(string url)
		{
			string domain;
			try
			{
				domain = new Uri(url).Authority ?? string.Empty;
				if (domain.StartsWith("www."))
				{
					domain = domain.Substring(4);
				}
			}
			catch
			{
				domain = string.Empty;
			}

			var matches = _database.Matches(domain.ToLowerInvariant());
			var result = _classifier.Classify(matches);
			return result;
		}

		public void ClearCache()
		{
			frameClassification.Clear();
		}

		public void AddNewSite(Site site)
		{
			// Results are discarded; the calls make sure both entries exist and carry domain
			// classifications before linking.
			GetClassification(site.ParentUrl);
			GetClassification(site.Url);

			var parentFrame = GetFrameClassification(site.ParentUrl);
			var frame = GetFrameClassification(site.Url);
			frame.SiteClassification = GetKeywordClassification(site);

			// When both URLs are the same string, linking is skipped rather than making the entry
			// its own child.
			if (!ReferenceEquals(parentFrame, frame))
			{
				parentFrame.AddChildFrame(frame);
			}
		}

		private CacheEntry GetFrameClassification(string url)
		{
			CacheEntry cacheEntry;
			if (frameClassification.TryGetValue(url, out cacheEntry))
			{
				return cacheEntry;
			}

			cacheEntry = new CacheEntry();
			frameClassification.Add(url, cacheEntry);

			return cacheEntry;
		}

		public Classification GetClassification(string url)
		{
			var cacheEntry = GetFrameClassification(url);
			// Also null when FilterDomains is off, so the lookup is retried on each call and gives
			// null again.
			if (cacheEntry.DomainClassification == null)
			{
				cacheEntry.DomainClassification = GetDomainClassification(url);
			}

			return cacheEntry.GetClassification();
		}

		public void AddCustomKeyword(string keyword, bool block, bool parseTitle, bool parseMetaTag, bool parseUrl,
			bool parseBody)
		{
			_database.AddCustomKeyword(keyword, block, parseTitle, parseMetaTag, parseUrl, parseBody);
		}
	}
}
