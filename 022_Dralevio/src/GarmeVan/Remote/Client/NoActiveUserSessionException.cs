using System;

namespace GarmeVan.Remote.Client;

/// <summary>
/// Thrown when no active user session is available.
/// </summary>
public class NoActiveUserSessionException : Exception
{
  public NoActiveUserSessionException(string message)
      : base(message)
  {
  }
}
