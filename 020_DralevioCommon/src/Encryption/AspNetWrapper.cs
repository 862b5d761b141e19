/*
 * Protector used off Windows: ASP.NET Core data protection with its keys in a folder of this
 * machine (all users' application data for LocalMachine, the user's own for CurrentUser). The
 * scope and the optional entropy select the purpose, so data protected with one of them does not
 * unprotect with another.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.AspNetCore.DataProtection;

namespace Dralevio.Common.Encryption
{
  internal sealed class AspNetWrapper : IProtector
  {
    private const string ApplicationName = "Dralevio.Common";

    private static IDataProtector CreateProtector(byte[] optionalEntropy, DataProtectionScope scope)
    {
      var root = Environment.GetFolderPath(scope == DataProtectionScope.LocalMachine
        ? Environment.SpecialFolder.CommonApplicationData
        : Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
      var keyDirectory = new DirectoryInfo(Path.Combine(root, "Dralevio", "DataProtection-Keys"));
      var provider = DataProtectionProvider.Create(keyDirectory, options => options.SetApplicationName(ApplicationName));
      return provider.CreateProtector(scope.ToString(), optionalEntropy == null ? string.Empty : Convert.ToBase64String(optionalEntropy));
    }

    public byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
    {
      return CreateProtector(optionalEntropy, scope).Protect(userData);
    }

    public byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
    {
      return CreateProtector(optionalEntropy, scope).Unprotect(encryptedData);
    }
  }
}
