/*
 * Keeps a page's text fields, set once by the constructor, and derives a lowercase domain from its
 * URL.
 */
using System;

namespace GarmeVan.Modules.WebFilter.WebsiteClassification
{
	public class Site
	{
		public readonly string Body;
		public readonly string MetaKeys;
		public readonly string ParentUrl;
		public readonly string Title;
		public readonly string Url;

		public Site(string parentUrl, string url, string title, string metaKeys, string body)
		{
			ParentUrl = parentUrl;
			Url = url;
			Title = title;
			MetaKeys = metaKeys;
			Body = body;
		}

		public string Domain
		{
			get
			{
				try
				{
					var domain = new Uri(Url).Authority ?? string.Empty;
					if (domain.StartsWith("www."))
					{
						domain = domain.Substring(4);
					}

					return domain.ToLowerInvariant();
				}
				catch
				{
					return string.Empty;
				}
			}
		}
	}
}
