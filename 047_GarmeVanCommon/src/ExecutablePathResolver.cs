using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using GarmeVan.Common.Security;

internal static class ExecutablePathResolver
{
  private static readonly List<string> x86ProbeDirs;
  private static readonly List<string> x64ProbeDirs;

  static ExecutablePathResolver()
  {
    x86ProbeDirs = new List<string>();
    x64ProbeDirs = new List<string>();
    List<string> stringList1 = Environment.Is64BitOperatingSystem ? x64ProbeDirs : x86ProbeDirs;
    List<string> stringList2 = Environment.Is64BitOperatingSystem ? x86ProbeDirs : x64ProbeDirs;
    string[] strArray = new string[1]{ au.ly(-1790884895) };
    string[] dirs = strArray;
    string folderPath1 = Environment.Is64BitOperatingSystem ? Environment.GetFolderPath(Environment.SpecialFolder.System) : Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
    stringList1.Add(folderPath1);
    foreach (string str in dirs)
      stringList1.Add(Path.Combine(folderPath1, str));
    if (Environment.Is64BitOperatingSystem)
    {
      string folderPath2 = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
      stringList2.Add(folderPath2);
      foreach (string str in dirs)
        stringList2.Add(Path.Combine(folderPath2, str));
    }
    stringList1.Add(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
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
    string folderPath3 = Environment.Is64BitOperatingSystem ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
    stringList1.Add(folderPath3);
    for (int index = 0; index < programFilesDirs.Length; ++index)
      stringList1.Add(Path.Combine(folderPath3, programFilesDirs[index]));
    if (!Environment.Is64BitOperatingSystem)
      return;
    string folderPath4 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
    stringList2.Add(folderPath4);
    for (int index = 0; index < programFilesDirs.Length; ++index)
      stringList2.Add(Path.Combine(folderPath4, programFilesDirs[index]));
  }

  public static string Expand(
    string str,
    bool is64Bit,
    ImpersonatedUserAccess impersonatedAccess)
  {
    string str1 = str;
    bool flag = is64Bit;
    ImpersonatedUserAccess access = impersonatedAccess;
    string input = MakeX86X64Substitutions(str1, flag);
    ImpersonatedUserAccess impersonatedUserAccess = access;
    return MacroResolver.Expand(input, impersonatedUserAccess);
  }

  public static bool TryGetPathToFilename(
    string str,
    bool is64Bit,
    ImpersonatedUserAccess impersonatedAccess,
    ref string fullName)
  {
    if (!Path.IsPathRooted(str) && string.IsNullOrEmpty(fullName))
    {
      foreach (string path in ExecutablePathResolver.GetProbeDirs(Environment.Is64BitOperatingSystem & is64Bit))
      {
        fullName = Path.Combine(path, str);
        if (File.Exists(fullName))
          return true;
      }
      fullName = string.Empty;
      using (RegistryKey registryKey1 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
      {
        using (RegistryKey subKey = registryKey1.OpenSubKey(au.ly(-1790885793) + str))
        {
          if (subKey == null)
            return false;
          object c0 = subKey.GetValue((string) null);
          if (c0 == null)
            return false;
          fullName = (string) c0;
        }
      }
    }
    fullName = ExecutablePathResolver.Expand(fullName, is64Bit, impersonatedAccess);
    if (!string.IsNullOrEmpty(fullName))
      return File.Exists(fullName);
    return false;
  }

  public static string MakeX86X64Substitutions(string A_0, bool A_1)
  {
    string str1 = A_0;
    bool flag = A_1;
    if (!flag)
    {
      string str2 = str1;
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
      string str3 = str2.Replace(oldValue1, newValue1).Replace(oldValue2, newValue2).Replace(oldValue3, newValue3).Replace(oldValue4, newValue4).Replace(oldValue5, newValue5);
      return str3;
    }
    string str4 = str1;
    string oldValue6 = au.ly(-1790885478);
    string newValue6 = au.ly(-1790885489);
    string oldValue7 = au.ly(-1790885458);
    string newValue7 = au.ly(-1790885431);
    string oldValue8 = au.ly(-1790885394);
    string newValue8 = au.ly(-1790885489);
    string oldValue9 = au.ly(-1790885622);
    string newValue9 = au.ly(-1790885431);
    string str5 = str4.Replace(oldValue6, newValue6).Replace(oldValue7, newValue7).Replace(oldValue8, newValue8).Replace(oldValue9, newValue9);
    return str5;
  }

  public static IEnumerable<string> GetProbeDirs(bool fApplyX64Subs)
  {
    return fApplyX64Subs ? (IEnumerable<string>) ExecutablePathResolver.x64ProbeDirs : (IEnumerable<string>) ExecutablePathResolver.x86ProbeDirs;
  }
}
