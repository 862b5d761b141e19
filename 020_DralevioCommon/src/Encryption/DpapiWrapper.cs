/*
 * Windows protector that passes every call straight to ProtectedData, so DPAPI's rules on scope
 * and entropy apply unchanged.
 */
using System.Security.Cryptography;

namespace Dralevio.Common.Encryption
{
  internal sealed class DpapiWrapper : IProtector
  {
    public byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
    {
      return ProtectedData.Protect(userData, optionalEntropy, scope);
    }

    public byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
    {
      return ProtectedData.Unprotect(encryptedData, optionalEntropy, scope);
    }
  }
}
