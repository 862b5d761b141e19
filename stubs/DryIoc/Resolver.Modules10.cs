// Stand-in for DryIoc (not served by NuGet here): the keyed Resolve form with required service type and
// arguments that GarmeVan's modules call, handing on to the container's keyed resolution.
using System;

namespace DryIoc
{
    public static class ResolverWithArgs
    {
        public static T Resolve<T>(this IResolver resolver, object serviceKey, IfUnresolved ifUnresolved, Type requiredServiceType, object[] args)
            => (T)resolver.Resolve(requiredServiceType ?? typeof(T), serviceKey, ifUnresolved);
    }
}
