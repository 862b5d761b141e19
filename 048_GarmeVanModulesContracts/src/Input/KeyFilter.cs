/*
 * Narrows a base key filter by direction: a key input matches only when the base test passes and
 * its down/up state equals IsKeyDown. Equality, hashing and text all include that flag.
 */
using System;
using System.Diagnostics;

namespace GarmeVan.Modules.Contracts.Input;

[DebuggerDisplay("{ToString()}")]
public class KeyFilter : BaseKeyFilter, IEquatable<KeyFilter>
{
    public bool IsKeyDown;

    public override bool IsMatching(KeyInput key)
    {
        if (!base.IsMatching(key))
            return false;

        return key.IsKeyDown == IsKeyDown;
    }

    public bool Equals(KeyFilter other)
    {
        return other != null && base.Equals(other) && other.IsKeyDown == IsKeyDown;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as KeyFilter);
    }

    public override int GetHashCode()
    {
        // Base hash times 7 plus the flag's hash, so two filters that differ only in direction
        // usually hash apart.
        return base.GetHashCode() * 7 + IsKeyDown.GetHashCode();
    }

    public override string ToString()
    {
        return base.ToString() + (IsKeyDown ? "+DOWN" : "+UP");
    }
}
