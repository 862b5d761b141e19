/*
 * Carries the URL of a page that failed to load and an optional offset pointing back to the page
 * that caused the load.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
	public class BasePageErrorData
	{
		public int? OffsetToInstigatorPage
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}
	}
}
