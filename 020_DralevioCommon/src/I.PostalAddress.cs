/*
 * A read-only postal address with street and house number as separate strings, plus an IsEmpty
 * flag.
 */
namespace Dralevio.Common
{
  public interface IPostalAddress
  {
    string Country { get; }
    string State { get; }

    string PostalCode { get; }

    string City { get; }

    string Street { get; }

    string HouseNumber { get; }

    bool IsEmpty { get; }

  }
}
