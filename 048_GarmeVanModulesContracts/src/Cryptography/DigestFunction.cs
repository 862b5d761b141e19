/*
 * String names of digest functions for the digestFunction argument of ICryptography, where Sha256
 * is the default.
 */
namespace GarmeVan.Modules.Contracts.Cryptography
{
  public static class DigestFunction
  {
    public const string Md5 = "md5";
    public const string Sha1 = "sha1";
    public const string Sha256 = "sha256";
    public const string Sha384 = "sha384";
    public const string Sha512 = "sha512";
  }
}
