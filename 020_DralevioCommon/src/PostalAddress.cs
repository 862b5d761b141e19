/*
 * Holds a postal address as six settable strings, with a check for whether every one of them is
 * unset.
 */
namespace Dralevio.Common
{
	public class PostalAddress : IPostalAddress
	{
		#region IPostalAddress Members

		public string City { get; set; }
		public string Country { get; set; }
		public string PostalCode { get; set; }
		public string State { get; set; }
		public string Street { get; set; }
		public string HouseNumber { get; set; }

		/// <summary>
		/// Null and empty strings count the same, but a single space in any field makes the address
		/// non-empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(Country) && string.IsNullOrEmpty(State) && string.IsNullOrEmpty(PostalCode) && string.IsNullOrEmpty(City) && string.IsNullOrEmpty(Street) && string.IsNullOrEmpty(HouseNumber); }
		}
		#endregion
	}
}
