/*
 * Encrypts text with BufferCipher under a pass phrase, turning UTF-8 bytes into Base64 text;
 * Decrypt undoes these steps in reverse order.
 */
namespace GarmeVan.Common.Security
{
    using System;
    using System.Text;

    public static class StringCipher
    {
        public static string Encrypt(string plainText, string passPhrase)
        {
            var encryptedBytes = BufferCipher.Encrypt(Encoding.UTF8.GetBytes(plainText), passPhrase);
            return Convert.ToBase64String(encryptedBytes);
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            // Input must be valid Base64, such as Encrypt's output.
            var plainBytes = BufferCipher.Decrypt(Convert.FromBase64String(cipherText), passPhrase);
            return Encoding.UTF8.GetString(plainBytes);
        }
    }
}
