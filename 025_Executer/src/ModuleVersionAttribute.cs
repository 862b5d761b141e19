/*
 * Attribute carrying an integer Version, applicable once to a module and not inherited.
 */
using System;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false), ModuleTag]
internal sealed class ModuleVersionAttribute : Attribute
{
    public readonly int Version;

    public ModuleVersionAttribute(int version)
    {
        Version = version;
    }
}
