/*
 * A read-only address with country, state, postal code, city, two street lines, latitude and
 * longitude as doubles, and an IsEmpty flag.
 */
using Dralevio.Common;

namespace Dralevio.Common
{
  public interface IGeoAddress
  {
    string Country { get; }
    string State { get; }

    string PostalCode { get; }

    string City { get; }

    string Street1 { get; }
    string Street2 { get; }

    double Latitude { get; }

    double Longitude { get; }

    bool IsEmpty { get; }

  }
}
