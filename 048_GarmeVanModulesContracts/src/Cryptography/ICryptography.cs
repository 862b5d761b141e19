/*
 * Declares the RPC crypto contract: key derivation, random data, string encryption and password
 * hashing. GeneratePasswordHash returns a DerivedKeyInfo, and VerifyPasswordHash takes that object
 * back together with the plain password.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Cryptography
{
  [RPC(LifeTimeName = "garmeVan.crypto")]
  public interface ICryptography
  {
    #region Public Properties

    [RPC]
    string[] KeyDerivationAlgorithms { get; }

    #endregion Public Properties

    #region Public Methods

    [RPC]
    string[] GetDigestFunctions(string algorithm);

    [RPC]
    byte[] DeriveKey(string algorithm, string password, byte[] salt, int iterations, int keyLength, string digestFunction);

    [RPC]
    byte[] GenerateRandomData(int size);

    [RPC]
    string EncryptString(string data, string password = null);

    [RPC]
    string DecryptString(string data, string password = null);

    [RPC]
    bool VerifyPasswordHash(string plainTextPassword, DerivedKeyInfo derivedKeyInfo);

    /// <summary>
    /// Defaults are pbkdf2, salt length 16, key length 32, 10000 iterations and sha256. The
    /// algorithm literal matches KeyDerivationAlgorithm.Pbkdf2.
    /// </summary>
    [RPC]
    DerivedKeyInfo GeneratePasswordHash(string plainTextPassword, string algorithm = "pbkdf2", int saltLength = 16, int keyLength = 32, int iterations = 10000, string digestFunction = DigestFunction.Sha256);

    #endregion Public Methods
  }
}
