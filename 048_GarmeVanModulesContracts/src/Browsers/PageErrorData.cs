/*
 * Adds a block reason, a Chromium error code and an error-page resource type to the base page
 * error data.
 */
using JsonRPC.Converters;
using Newtonsoft.Json;

namespace GarmeVan.Modules.Contracts.Browsers
{
	public class PageErrorData : BasePageErrorData
	{
		public string BlockReason
		{
			get;
			set;
		}

		/// <summary>
		/// The error code is written and read through NumberEnumConverter instead of the default
		/// enum handling.
		/// </summary>
		[JsonConverter(typeof(NumberEnumConverter))]
		public ChromiumErrorCode ErrorCode
		{
			get;
			set;
		}

		public ErrorPageUriType ResourceType
		{
			get;
			set;
		}
	}
}
