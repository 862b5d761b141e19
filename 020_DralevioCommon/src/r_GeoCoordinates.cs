/*
 * Mutable latitude/longitude pair with value equality; its default value is (0, 0). Equality uses
 * == on both doubles, so a NaN coordinate never compares equal. The hash XORs the two component
 * hashes, so swapped pairs such as (1, 2) and (2, 1) hash alike. ToString produces
 * "latitude,longitude" in the current culture's number format.
 */
using System;

namespace Dralevio.Common
{
  public struct r_GeoCoordinates : IEquatable<r_GeoCoordinates>
  {
    private double md_Latitude;
    private double md_Longitude;

    public static bool operator ==(r_GeoCoordinates ar_Left, r_GeoCoordinates ar_Right)
        => ar_Left.Equals(ar_Right);

    public static bool operator !=(r_GeoCoordinates ar_Left, r_GeoCoordinates ar_Right)
        => !ar_Left.Equals(ar_Right);

    public r_GeoCoordinates(double ad_Latitude, double ad_Longitude)
    {
      md_Latitude = ad_Latitude;
      md_Longitude = ad_Longitude;
    }

    public double Latitude { get => md_Latitude; set => md_Latitude = value; }

    public double Longitude { get => md_Longitude; set => md_Longitude = value; }

    public bool Equals(r_GeoCoordinates ar_Other)
        => md_Latitude == ar_Other.md_Latitude && md_Longitude == ar_Other.md_Longitude;

    public override bool Equals(object obj)
        => obj is r_GeoCoordinates && Equals((r_GeoCoordinates)obj);

    public override int GetHashCode()
        => md_Latitude.GetHashCode() ^ md_Longitude.GetHashCode();

    public override string ToString()
        => $"{md_Latitude},{md_Longitude}";
  }
}
