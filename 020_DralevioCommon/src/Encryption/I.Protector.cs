/*
 * Internal contract that protects and unprotects byte arrays with optional entropy and a
 * DataProtectionScope.
 */
using System.Security.Cryptography;

namespace Dralevio.Common.Encryption
{
  internal interface IProtector
  {

    byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope);

    byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope);
  }
}
