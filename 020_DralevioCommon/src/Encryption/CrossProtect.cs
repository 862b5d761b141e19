/*
 * Picks one protector per process when the type is first used: the DPAPI wrapper on Windows and
 * AspNetWrapper on every other platform. Protect and Unprotect forward their data, entropy and
 * scope unchanged to that single instance, so both directions always go through the same
 * implementation within a process.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Dralevio.Common.Encryption
{

  /// <summary>
  /// Provides cross platform system protection primitives required to protect sensitive user data stored on a user's
  /// machine such as passwords, keys, or connection strings.
  /// </summary>
  public static class CrossProtect
  {
    /// <summary>
    /// Runs once at type initialization. An exception thrown by CreateProtector surfaces as
    /// TypeInitializationException on first use of the class.
    /// </summary>
    private static readonly IProtector _protector = CreateProtector();

    private static IProtector CreateProtector()
    {
      // The decision is made at run time from the current OS, not at build time.
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      {
        return new DpapiWrapper();
      }

      return new AspNetWrapper();
    }

    /// <summary>
    ///   Encrypts user data in a way that is linked to the current user account (or the machine, if the
    ///   <paramref name="scope">protectionScope</paramref> is set)
    /// </summary>
    /// <param name="userData">The data that needs to be encrypted</param>
    /// <param name="optionalEntropy">
    ///   An additional byte array that is used to make the encryption stronger. If this array is
    ///   provided, the user data cannot be unencrypted unless the same array is provided to the Unprotect method
    /// </param>
    /// <param name="scope">
    ///   protectionScope can be DataProtectionScope.CurrentUser (which ties the data to the user) or
    ///   DataProctionScope.LocalMachine (which ties the data to the computer)
    /// </param>
    /// <returns>the encrypted byte sequence.</returns>
    /// <remarks>
    ///   If your application handles encryption losely, for example by first creating data and then spinning off a thread
    ///   that handles encryption, the process might terminate - or even boot up into the "user profile isn't immediately
    ///   available" window - and the encryption might not happen at all. This cannot happen if you use the CryptProtectData()
    ///   API, because the physical encrypting is done by the same thread that called the sensitive user data is encrypted and
    ///   ready to be written on disk.
    /// </remarks>
    public static byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
    {
      // No argument checks happen here; null handling is left to the chosen protector.
      return _protector.Protect(userData, optionalEntropy, scope);
    }

    /// <summary>
    ///   Unprotects data previously encrypted by Protect().
    /// </summary>
    /// <param name="encryptedData">The data that needs to be decrypted</param>
    /// <param name="optionalEntropy">
    ///   An optional second entropy used to make the encryption stronger, provided to Protect() when
    ///   the data was Protected
    /// </param>
    /// <param name="scope">
    ///   Use the same <paramref name="scope">scope</paramref> as with Protect(). Mismatching scopes will not succeed - i.e. if
    ///   you encrypt using LocalMachine, you must decrypt using LocalMachine as well.
    /// </param>
    /// <returns>the decrypted byte sequence.</returns>
    public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
    {
      // Decryption goes through the same static protector that Protect used.
      return _protector.Unprotect(encryptedData, optionalEntropy, scope);
    }
  }
}
