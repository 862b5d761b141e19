/*
 * Holds a virtual key with two flags, Eat and EatRemaining, in plain backing fields with no
 * checks; nothing here matches keys.
 */
using GarmeVan.Common;

namespace GarmeVan.Modules.Contracts.Input;

public class VirtualKeyFilter
{
    private VirtualKey _virtualKey;

    private bool _eat;

    private bool _eatRemaining;

    public VirtualKey VirtualKey
    {
        get => _virtualKey;
        set => _virtualKey = value;
    }

    public bool Eat
    {
        get => _eat;
        set => _eat = value;
    }

    public bool EatRemaining
    {
        get => _eatRemaining;
        set => _eatRemaining = value;
    }
}
