namespace GarmeVan.Common.Configuration
{
    public static partial class RegistryAccess
    {
        /// <summary>Default that no stored value equals: tells "value missing" from an empty string.</summary>
        private static readonly string NullValue = "\0null";
    }
}
