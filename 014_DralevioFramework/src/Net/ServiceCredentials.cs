/*
 * Value type that pairs a service name with a password. The constructor rejects null or empty
 * values, but the settable properties and the default struct value can still hold null.
 */
namespace Dralevio.Framework.Net
{
  using System.Diagnostics;

  using Microsoft;

  public struct ServiceCredentials
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string password;

    public ServiceCredentials(string name, string password)
        : this()
    {
      Requires.NotNullOrEmpty(name, nameof(name));
      Requires.NotNullOrEmpty(password, nameof(password));

      this.Name = name;
      this.Password = password;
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
  }
}
