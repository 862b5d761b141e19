/*
 * Signals that a required configuration, or an element within it, could not be found. The Create
 * factories build the message from the configuration name and, optionally, an element path and an
 * inner exception.
 */
using System.Configuration;

namespace Dralevio.Configuration
{
  public class k_ConfigurationNotFoundException : ConfigurationErrorsException
  {
      public static k_ConfigurationNotFoundException Create(string as_ConfigurationName)
      {
          return new k_ConfigurationNotFoundException("Required configuration '" + as_ConfigurationName + "' not found");
      }
      public static k_ConfigurationNotFoundException Create(string as_ConfigurationName, string as_ElementPath)
      {
          // A null or empty path is shown as <null>, so Create("app", "") reports 'app:<null>',
          // while Create("app", "db") reports 'app:db'.
          if (string.IsNullOrEmpty(as_ElementPath))
          {
              as_ElementPath = "<null>";
          }
          return new k_ConfigurationNotFoundException("Required configuration element '" + as_ConfigurationName + ":" + as_ElementPath + "' not found");
      }
      public static k_ConfigurationNotFoundException Create(string as_ConfigurationName, string as_ElementPath, System.Exception innerException)
      {
          if (string.IsNullOrEmpty(as_ElementPath))
          {
              as_ElementPath = "<null>";
          }
          return new k_ConfigurationNotFoundException("Required configuration element '" + as_ConfigurationName + ":" + as_ElementPath + "' not found", innerException);
      }

    // Constructors
    public k_ConfigurationNotFoundException(string as_Message) : base(as_Message)
    {}
    public k_ConfigurationNotFoundException(string as_Message, System.Exception innerException) : base(as_Message, innerException)
    {}
  };
}
