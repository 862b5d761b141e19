/*
 * Read-only facts about the operating system: processor architecture, version, platform, service
 * pack, Windows product type and product name.
 */
using Dralevio.Common;

using System;
using System.Runtime.InteropServices;



namespace Dralevio.Common
{
  public interface IOperatingSystem
  {
    e_ProcessorArchitecture Architecture { get; }
    Version Version { get; }
    PlatformID Platform { get; }
    string ServicePack { get; }
    e_WindowsProductType ProductType { get; }

    string ProductName { get; }

  }
}
