using System;

/// <summary>Tags the module attributes of this assembly (<see cref="ModuleVersionAttribute"/>).</summary>
internal sealed class ModuleTagAttribute : Attribute
{
}
