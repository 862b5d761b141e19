/*
 * Value type that carries one of four kinds of user credentials: a bare token, a name with a plain
 * password, a name with a password hash, or a name with a JWT token object. Each constructor
 * checks its own inputs and sets the fields of the other kinds to null, so a newly built value
 * carries only one kind of secret. All properties stay settable afterwards, so that rule holds
 * only as constructed.
 */
namespace Dralevio.Framework.Net
{
  using System.Diagnostics;

  using Microsoft;

  public struct UserCredentials
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string password;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private byte[] passwordHash;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string token;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private JwtToken jwtToken;

    public UserCredentials(string token)
        : this()
    {
      // Unlike the name checks in the other constructors, this check also rejects a token made
      // only of whitespace.
      Requires.NotNullOrWhiteSpace(token, nameof(token));

      JwtToken = null;
      Name = null;
      Password = null;
      PasswordHash = null;
      Token = token;
    }

    public UserCredentials(string name, string password)
        : this()
    {
      Requires.NotNullOrEmpty(name, nameof(name));
      Requires.NotNullOrEmpty(password, nameof(password));

      JwtToken = null;
      PasswordHash = null;
      Token = null;
      Name = name;
      Password = password;
    }

    public UserCredentials(string name, byte[] passwordHash)
        : this()
    {
      Requires.NotNullOrEmpty(name, nameof(name));
      // On an array, NotNullOrEmpty also rejects a zero-length hash.
      Requires.NotNullOrEmpty(passwordHash, nameof(passwordHash));

      JwtToken = null;
      Password = null;
      Token = null;
      Name = name;
      PasswordHash = passwordHash;
    }

    public UserCredentials(string name, JwtToken jwtToken)
        : this()
    {
      Requires.NotNullOrEmpty(name, nameof(name));
      Requires.NotNull(jwtToken, nameof(jwtToken));

      JwtToken = jwtToken;
      Password = null;
      Token = null;
      Name = name;
      PasswordHash = null;
    }

    public string Name
    {
      get => name;
      set => name = value;
    }

    public string Password
    {
      get => password;
      set => password = value;
    }

    public byte[] PasswordHash
    {
      get => passwordHash;
      set => passwordHash = value;
    }

    public string Token
    {
      get => token;
      set => token = value;
    }

    public JwtToken JwtToken
    {
      get => jwtToken;
      set => jwtToken = value;
    }
  }
}
