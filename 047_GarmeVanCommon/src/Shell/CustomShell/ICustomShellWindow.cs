/*
 * Disposable shell window wrapper exposing its handle and shell registration.
 */
using System;

namespace GarmeVan.Common.Shell.CustomShell
{
    public interface ICustomShellWindow : IDisposable
    {
        IntPtr Handle { get; }
        bool IsShellWindow { get; }
        bool RegisterAsShell();
    }
}
