using System;
using System.Text;
using System.Security.Cryptography;
using Dralevio.Common.Encryption;

namespace Dralevio.Common.Tools
{
    /// <summary>
    /// Vereinfacht den Zugriff auf die Klasse <see cref="ProtectedData"/>
    /// </summary>
    public static class ProtectedDataHelper
    {
        /// <summary>
        /// Entschlüsselt einen verschlüsselten Unicode-String. 
        /// </summary>
        /// <param name="encryptedUnicodeStringAsBase64String">verschlüsselter String als BASE64 codierter String</param>
        /// <returns>unverschlüsselter String</returns>
        /// <remarks>Der zu entschlüsselnede String muss mit <see cref="ProtectedData.Protect(byte[], byte[], DataProtectionScope)"/> und einen als Unicode codierten String verschlüsselt worden sein.
        /// </remarks>
        public static string Unprotect(string encryptedUnicodeStringAsBase64String)
        {
            byte[] result = CrossProtect.Unprotect( Convert.FromBase64String(encryptedUnicodeStringAsBase64String), null, DataProtectionScope.LocalMachine);
            return System.Text.Encoding.Unicode.GetString(result);

        }

        /// <summary>
        /// Entschlüsselt einen Datenblock, der mit Protect verschlüsselt wurde.
        /// </summary>
        /// <param name="encryptedData">verschlüsselter Block</param>
        /// <returns>unverschlüsselter Block</returns>
        public static byte[] Unprotect(byte[] encryptedData)
        {
            if (encryptedData == null)
                throw new ArgumentNullException("encryptedData");
            return CrossProtect.Unprotect(encryptedData, null, DataProtectionScope.LocalMachine);
        }

        /// <summary>
        /// Verschlüsselt einen Unicode-String.
        /// </summary>
        /// <param name="unprotectedString">der unverschlüsselte Unicode-String</param>
        /// <returns>der verschlüsselte String im Base64-Format</returns>
        /// <remarks>Der verschlüsselte String ist nicht zu verwechseln mit einem mit Base64-Verfahren codierten String.</remarks>
        public static string Protect(string unprotectedString)
        {
            byte[] encrypted = CrossProtect.Protect( System.Text.Encoding.Unicode.GetBytes( unprotectedString ), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Verschlüsselt einen Datenblock.
        /// </summary>
        /// <param name="data">Datenblock</param>
        /// <returns>verschlüsselter Block</returns>
        public static byte[] Protect(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            return CrossProtect.Protect(data, null, DataProtectionScope.LocalMachine);
        }
    }
}
