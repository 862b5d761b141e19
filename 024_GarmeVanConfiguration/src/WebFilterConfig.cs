/*
 * Groups the content, scheme and URL filter sections behind plain properties. With no constructor,
 * all three start null, so callers must assign them or check for null before use.
 */
namespace GarmeVan.Configuration
{
	public class WebFilterConfig
	{
		private ContentFilterConfig contentFilter;

		private SchemeFilterConfig schemeFilter;

		private UrlFilterConfig urlFilter;

		public ContentFilterConfig ContentFilter
		{
			get
			{
				return contentFilter;
			}
			set
			{
				contentFilter = value;
			}
		}

		public SchemeFilterConfig SchemeFilter
		{
			get
			{
				return schemeFilter;
			}
			set
			{
				schemeFilter = value;
			}
		}

		public UrlFilterConfig UrlFilter
		{
			get
			{
				return urlFilter;
			}
			set
			{
				urlFilter = value;
			}
		}
	}
}
