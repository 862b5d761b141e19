/*
 * Describes the machine, the current user and the running application, and manages two sets of
 * named variables: environment variables and a separate set of user variables. Each set has add,
 * set, remove, get and expand operations. IEnvironmentDescription exposes the application
 * properties read-only; IEditableEnvironmentDescription adds setters for eight of them.
 */
using Microsoft.Win32;

using System;
using System.Security.Principal;

namespace Dralevio.Common
{
  /// <summary>
  /// Each property here redeclares a getter-only member of the same name in IEnvironmentDescription
  /// and hides it, so code that holds only the base interface cannot set these values.
  /// </summary>
  public interface IEditableEnvironmentDescription : IEnvironmentDescription
  {
    string CompanyName { get; set; }

    string ProductName { get; set; }

    Version ProductVersion { get; set; }

    string AppName { get; set; }

    string AppDirectory { get; set; }
    
    string AppConfigurationFilePath { get; set; }

    string AppLicenseFilePath { get; set; }

    string AppCommonDataDirectory { get; set; }
  }


  public interface IEnvironmentDescription
  {
    string ComputerName { get; }
    IOperatingSystem OperatingSystem { get; }
    bool IsRunning64 { get; }

    string WindowsDirectory { get; }
    string SystemDirectory { get; }
    string TempDirectory { get; }
    
    string GetDirectory(Environment.SpecialFolder specialFolder);
    /// <summary>
    /// This overload takes SpecialFolderOption from this library.
    /// </summary>
    string GetDirectory(SpecialFolder specialFolder,
      SpecialFolderOption folderOption);

    string CurrentUserDomainName { get; }

    string CurrentUserName { get; }

    bool HasEnvironmentVariable(string name);
    void AddEnvironmentVariable(string name, string value);
    void SetEnvironmentVariable(string name, string value);
    void RemoveEnvironmentVariable(string name);
    string GetEnvironmentVariable(string name);
    /// <summary>
    /// EnvironmentVariableTarget picks the process, user or machine scope, as in
    /// System.Environment.
    /// </summary>
    string GetEnvironmentVariable(string name, EnvironmentVariableTarget variableTarget);
    string ExpandEnvironmentVariables(string value);
    bool ContainsEnvironmentVariables(string value);

    bool ContainsUserVariables(string value);
    bool HasUserVariable(string name);
    void AddUserVariable(string name, string value);
    void SetUserVariable(string name, string value);
    void RemoveUserVariable(string name);
    /// <summary>
    /// Reports through its bool result whether the user variable exists.
    /// </summary>
    bool TryGetUserVariable(string name, out string value);
    string GetUserVariable(string name);
    string ExpandUserVariables(string value);
    string ExpandPath(string path);



    #region Application properties
    
    string CompanyName { get; }

    string ProductName { get; }

    Version ProductVersion { get; }

    string AppCommandLine { get; }

    string[] AppCommandLineArguments { get; }


    string AppDirectory { get; }
    string AppFilePath { get; }
    string AppFileName { get; }
    string AppName { get; }

    string AppConfigurationFilePath { get; }

    string AppLicenseFilePath { get; }

    string AppCommonDataDirectory { get; }

    Version AppVersion { get; }
    #endregion Application properties
  }
}
