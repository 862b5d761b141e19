/*
 * Holds a set of URL block filters and expands environment variables in each filter value before
 * use.
 */
#nullable enable
using JsonRPC;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.WebFilter;

namespace GarmeVan.Modules.WebFilter;

public class UrlBlockSet : UrlFilterHandlerBase<UrlBlockFilter>, IUrlBlockSet, IUrlFilterSet<UrlBlockFilter>, IUrlFilterHandler<UrlBlockFilter>, IRPCInstance
{
    private readonly IEnvironment _environment;

    public UrlBlockSet(IEnvironment environment)
    {
        _environment = environment;
    }

    /// <summary>
    /// Falls back to the raw value when there is no environment or when expansion yields null.
    /// </summary>
    protected override string? ExpandValue(string value)
    {
        string? text = _environment?.Expand(value, null);
        if (text == null)
        {
            text = value;
        }
        return text;
    }
}
