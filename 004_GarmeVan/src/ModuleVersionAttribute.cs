/*
 * Carries one integer version on a module; only one is allowed per module, and it is not
 * inherited.
 */
using System;
using System.Reflection;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
sealed class ModuleVersionAttribute : Attribute
{
    public readonly int Version;

    public ModuleVersionAttribute(int version)
    {
        Version = version;
    }
}
