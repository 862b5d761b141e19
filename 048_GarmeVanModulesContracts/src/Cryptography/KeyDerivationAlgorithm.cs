/*
 * Names of key derivation algorithms for ICryptography; only pbkdf2 is defined here.
 */
namespace GarmeVan.Modules.Contracts.Cryptography
{
  public static class KeyDerivationAlgorithm
  {
    public const string Pbkdf2 = "pbkdf2";
  }
}
