/*
 * Finds executable files on disk for either 32-bit or 64-bit targets. The static constructor fills
 * one list of probe directories per bitness, drawn from the system, Windows and program-files
 * folders. TryGetPathToFilename searches the matching list for a bare file name and, failing that,
 * reads a per-name key under HKEY_LOCAL_MACHINE, then passes the result through Expand. Expand
 * first swaps bitness-specific tokens through MakeX86X64Substitutions, then hands the text to
 * MacroResolver with the impersonated user's access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using GarmeVan.Common.Security;

internal static class ExecutablePathResolver
{
  /// <summary>
  /// Filled once by the static constructor and only read afterwards; on a 32-bit OS the x64 list
  /// stays empty.
  /// </summary>
  private static readonly List<string> x86ProbeDirs;
  private static readonly List<string> x64ProbeDirs;

  static ExecutablePathResolver()
  {
    x86ProbeDirs = new List<string>();
    x64ProbeDirs = new List<string>();
    // These two locals point at the list matching the OS bitness and at the other one, so later
    // Adds land in x64ProbeDirs or x86ProbeDirs without further branching.
    List<string> nativeProbeDirs = Environment.Is64BitOperatingSystem ? x64ProbeDirs : x86ProbeDirs;
    List<string> otherProbeDirs = Environment.Is64BitOperatingSystem ? x86ProbeDirs : x64ProbeDirs;
    // A single relative subdirectory name, probed under each system folder.
    string[] dirs = new string[1]{ au.ly(-1790884895) };
    string systemDir = Environment.Is64BitOperatingSystem ? Environment.GetFolderPath(Environment.SpecialFolder.System) : Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
    nativeProbeDirs.Add(systemDir);
    foreach (string str in dirs)
      nativeProbeDirs.Add(Path.Combine(systemDir, str));
    if (Environment.Is64BitOperatingSystem)
    {
      string systemX86Dir = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
      otherProbeDirs.Add(systemX86Dir);
      foreach (string str in dirs)
        otherProbeDirs.Add(Path.Combine(systemX86Dir, str));
    }
    // The Windows folder goes only into the native list; the x86 list on a 64-bit OS gets no
    // matching entry.
    nativeProbeDirs.Add(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
    // Thirteen relative names, each combined with the program-files folder of the list being
    // filled.
    string[] programFilesDirs = new string[13]
    {
    au.ly(-1790885090),
    au.ly(-1790885066),
    au.ly(-1790885076),
    au.ly(-1790885046),
    au.ly(-1790885014),
    au.ly(-1790885750),
    au.ly(-1790885718),
    au.ly(-1790885691),
    au.ly(-1790885643),
    au.ly(-1790885655),
    au.ly(-1790885862),
    au.ly(-1790885839),
    au.ly(-1790885854)
    };
    string programFilesDir = Environment.Is64BitOperatingSystem ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
    nativeProbeDirs.Add(programFilesDir);
    for (int index = 0; index < programFilesDirs.Length; ++index)
      nativeProbeDirs.Add(Path.Combine(programFilesDir, programFilesDirs[index]));
    // On a 32-bit OS the other list gets no program-files entries.
    if (!Environment.Is64BitOperatingSystem)
      return;
    string programFilesX86Dir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
    otherProbeDirs.Add(programFilesX86Dir);
    for (int index = 0; index < programFilesDirs.Length; ++index)
      otherProbeDirs.Add(Path.Combine(programFilesX86Dir, programFilesDirs[index]));
  }

  public static string Expand(
    string str,
    bool is64Bit,
    ImpersonatedUserAccess impersonatedAccess)
  {
    string input = MakeX86X64Substitutions(str, is64Bit);
    return MacroResolver.Expand(input, impersonatedAccess);
  }

  /// <summary>
  /// Returns whether the resolved fullName exists on disk. The directory and registry search runs
  /// only for a relative str with an empty fullName. A non-empty fullName passed in is expanded and
  /// checked as given, and str is then not used.
  /// </summary>
  public static bool TryGetPathToFilename(
    string str,
    bool is64Bit,
    ImpersonatedUserAccess impersonatedAccess,
    ref string fullName)
  {
    if (!Path.IsPathRooted(str) && string.IsNullOrEmpty(fullName))
    {
      // Because of the AND, a 32-bit OS always probes the x86 list, even when is64Bit is true. The
      // first directory in list order that holds the file wins, and that hit returns without macro
      // expansion.
      foreach (string path in ExecutablePathResolver.GetProbeDirs(Environment.Is64BitOperatingSystem & is64Bit))
      {
        fullName = Path.Combine(path, str);
        if (File.Exists(fullName))
          return true;
      }
      // Cleared so that a missing registry key or value leaves fullName empty rather than holding
      // the last probed path.
      fullName = string.Empty;
      // The registry view follows is64Bit alone, so it is chosen independently of the probe list
      // above.
      using (RegistryKey registryKey1 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
      {
        using (RegistryKey subKey = registryKey1.OpenSubKey(au.ly(-1790885793) + str))
        {
          if (subKey == null)
            return false;
          // GetValue(null) reads the key's default value; the cast below throws if that value is
          // not a string.
          object value = subKey.GetValue(null);
          if (value == null)
            return false;
          fullName = (string) value;
        }
      }
    }
    // Registry values and passed-in paths may contain macros or bitness tokens, so they are
    // expanded before the existence check; an empty result counts as not found.
    fullName = ExecutablePathResolver.Expand(fullName, is64Bit, impersonatedAccess);
    if (!string.IsNullOrEmpty(fullName))
      return File.Exists(fullName);
    return false;
  }

  /// <summary>
  /// Chained string.Replace calls are ordinal and case-sensitive, and each runs on the previous
  /// one's output, so their order matters. In the 32-bit branch the second and fourth tokens share
  /// one replacement, as do the third and fifth; in the 64-bit branch the first and third share
  /// one, as do the second and fourth.
  /// </summary>
  public static string MakeX86X64Substitutions(string path, bool is64Bit)
  {
    if (!is64Bit)
    {
      string oldValue1 = au.ly(-1790885588);
      string newValue1 = au.ly(-1790885566);
      string oldValue2 = au.ly(-1790885478);
      string newValue2 = au.ly(-1790885509);
      string oldValue3 = au.ly(-1790885458);
      string newValue3 = au.ly(-1790882150);
      string oldValue4 = au.ly(-1790885394);
      string newValue4 = au.ly(-1790885509);
      string oldValue5 = au.ly(-1790885622);
      string newValue5 = au.ly(-1790882150);
      return path.Replace(oldValue1, newValue1).Replace(oldValue2, newValue2).Replace(oldValue3, newValue3).Replace(oldValue4, newValue4).Replace(oldValue5, newValue5);
    }
    string oldValue6 = au.ly(-1790885478);
    string newValue6 = au.ly(-1790885489);
    string oldValue7 = au.ly(-1790885458);
    string newValue7 = au.ly(-1790885431);
    string oldValue8 = au.ly(-1790885394);
    string newValue8 = au.ly(-1790885489);
    string oldValue9 = au.ly(-1790885622);
    string newValue9 = au.ly(-1790885431);
    return path.Replace(oldValue6, newValue6).Replace(oldValue7, newValue7).Replace(oldValue8, newValue8).Replace(oldValue9, newValue9);
  }

  /// <summary>
  /// Returns the shared list itself, not a copy.
  /// </summary>
  public static IEnumerable<string> GetProbeDirs(bool fApplyX64Subs)
  {
    return fApplyX64Subs ? ExecutablePathResolver.x64ProbeDirs : ExecutablePathResolver.x86ProbeDirs;
  }
}
