/*
 * Provides PBKDF2 password hashing and checking, random byte generation, and string encryption
 * through StringCipher. GeneratePasswordHash draws a fresh salt, derives a key and stores every
 * parameter in a DerivedKeyInfo. VerifyPasswordHash later replays DeriveKey with those stored
 * parameters and compares the bytes. DeriveKey checks the digest against GetDigestFunctions before
 * calling Rfc2898DeriveBytes, so an unknown algorithm or digest fails with NotSupportedException.
 * The class holds no state, and Dispose does nothing.
 */
using System.Linq;
using System.Security.Cryptography;
using GarmeVan.Common.Security;
using GarmeVan.Modules.Contracts.Cryptography;

namespace GarmeVan.Modules.Cryptography
{
    public class Cryptography : ICryptography
    {
        /// <summary>
        /// Lists the digest names allowed for an algorithm. The algorithm name is matched ignoring
        /// case, and any algorithm except PBKDF2 throws.
        /// </summary>
        public string[] GetDigestFunctions(string algorithm)
        {
            if (algorithm.Equals(KeyDerivationAlgorithm.Pbkdf2, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return new string[]
                {
                    DigestFunction.Md5,
                    DigestFunction.Sha1,
                    DigestFunction.Sha256,
                    DigestFunction.Sha384,
                    DigestFunction.Sha512
                };
            }

            throw new System.NotSupportedException("Algorithm unknown.");
        }

        /// <summary>
        /// Builds a new one-element array on each read.
        /// </summary>
        public string[] KeyDerivationAlgorithms => new string[]
        {
            KeyDerivationAlgorithm.Pbkdf2
        };

        public byte[] DeriveKey(string algorithm, string password, byte[] salt, int iterations, int keyLength, string digestFunction)
        {
            // GetDigestFunctions throws for an unknown algorithm, so this check rejects bad
            // algorithms as well as bad digests. Digests are compared ignoring case, so "sha256"
            // passes like "SHA256".
            if (!GetDigestFunctions(algorithm).Contains(digestFunction, System.StringComparer.InvariantCultureIgnoreCase))
            {
                throw new System.NotSupportedException("Digest function unknown.");
            }

            if (algorithm.Equals(KeyDerivationAlgorithm.Pbkdf2, System.StringComparison.InvariantCultureIgnoreCase))
            {
                // Rfc2898DeriveBytes runs PBKDF2 with an HMAC of the chosen hash.
                // GetBytes(keyLength) returns exactly keyLength bytes, for example 32 bytes for a
                // 256-bit key.
                using (Rfc2898DeriveBytes derivedKey = new Rfc2898DeriveBytes(password, salt, iterations, ConvertNameToHashAlgorithmName(digestFunction)))
                {
                    return derivedKey.GetBytes(keyLength);
                }
            }

            throw new System.NotSupportedException("Algorithm unknown.");
        }

        /// <summary>
        /// Fills a new array of size bytes from the cryptographic generator. A size of 0 gives an
        /// empty array, and a negative size throws at array creation.
        /// </summary>
        public byte[] GenerateRandomData(int size)
        {
            byte[] rngSalt = new byte[size];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(rngSalt);
                return rngSalt;
            }
        }

        public string EncryptString(string data, string password)
        {
            // Only null is replaced by the derived default password, not an empty string.
            // DecryptString does the same, so text encrypted with a null password decrypts with a
            // null password.
            password = password ?? GetDefaultPasswordForStringCipher();
            return StringCipher.Encrypt(data, password);
        }

        public string DecryptString(string data, string password)
        {
            password = password ?? GetDefaultPasswordForStringCipher();
            return StringCipher.Decrypt(data, password);
        }

        public bool VerifyPasswordHash(string plainTextPassword, DerivedKeyInfo derivedKeyInfo)
        {
            // A missing hash record counts as a failed match rather than an exception.
            if (derivedKeyInfo == null)
            {
                return false;
            }

            // The stored key's length, salt, iteration count and digest are reused, so the right
            // password reproduces the same byte sequence.
            var testKey = DeriveKey(derivedKeyInfo.Algorithm, plainTextPassword, derivedKeyInfo.Salt, derivedKeyInfo.Iterations, derivedKeyInfo.Key.Length, derivedKeyInfo.Digest);
            return CollectionChecks.ByteArraysEqual(derivedKeyInfo.Key, testKey);
        }

        public DerivedKeyInfo GeneratePasswordHash(string plainTextPassword, string algorithm, int saltLength, int keyLength, int iterations, string digestFunction)
        {
            // A new salt on each call means hashing the same password twice gives different keys.
            var salt = GenerateRandomData(saltLength);
            var key = DeriveKey(algorithm, plainTextPassword, salt, iterations, keyLength, digestFunction);

            return new DerivedKeyInfo
            {
                Algorithm = algorithm,
                Salt = salt,
                Key = key,
                Iterations = iterations,
                Digest = digestFunction
            };
        }


        public void Dispose()
        {

        }

        private string GetDefaultPasswordForStringCipher()
        {
            return ResourceHelper.DeriveEncryptionKey(ResourceHelper.StringCipherResourceDefaultSalt,
                ResourceHelper.EncryptionPasswordDefault, PasswordProvider.GetWindowsAccountsInfo());
        }

        /// <summary>
        /// Maps a digest name to HashAlgorithmName, ignoring case. DeriveKey has already checked
        /// the name, so this throw only fires for callers that skip that check.
        /// </summary>
        private HashAlgorithmName ConvertNameToHashAlgorithmName(string name)
        {
            if (name.Equals(DigestFunction.Md5, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return HashAlgorithmName.MD5;
            }
            else if (name.Equals(DigestFunction.Sha1, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return HashAlgorithmName.SHA1;
            }
            else if (name.Equals(DigestFunction.Sha256, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return HashAlgorithmName.SHA256;
            }
            else if (name.Equals(DigestFunction.Sha384, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return HashAlgorithmName.SHA384;
            }
            else if (name.Equals(DigestFunction.Sha512, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return HashAlgorithmName.SHA512;
            }
            else
            {
                throw new System.NotSupportedException("Digest function unknown.");
            }
        }
    }
}
