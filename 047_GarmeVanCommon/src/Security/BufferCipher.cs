namespace GarmeVan.Common.Security
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>
    /// AES-256-CBC with a key derived from the pass phrase (PBKDF2, random salt); salt and IV travel in front of the cipher text.
    /// </summary>
    public static class BufferCipher
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int Iterations = 10000;

        public static byte[] Encrypt(byte[] data, string passPhrase)
        {
            var salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);

            using (var aes = CreateAes(passPhrase, salt))
            using (var output = new MemoryStream())
            {
                aes.GenerateIV();
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    crypto.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        public static byte[] Decrypt(byte[] data, string passPhrase)
        {
            if (data.Length < SaltSize + IvSize)
                throw new CryptographicException("Cipher text is too short.");

            var salt = new byte[SaltSize];
            var iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);

            using (var aes = CreateAes(passPhrase, salt))
            using (var output = new MemoryStream())
            {
                aes.IV = iv;
                using (var crypto = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    crypto.Write(data, SaltSize + IvSize, data.Length - SaltSize - IvSize);
                return output.ToArray();
            }
        }

        private static Aes CreateAes(string passPhrase, byte[] salt)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var keyDerivation = new Rfc2898DeriveBytes(passPhrase, salt, Iterations))
                aes.Key = keyDerivation.GetBytes(32);
            return aes;
        }
    }
}
