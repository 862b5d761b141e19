namespace GarmeVan.Modules.Contracts
{
    /// <summary>Names the contracts use as defaults.</summary>
    public static class HardcodedNames
    {
        public const string SHA512AlgorithmNameCamelCase = "Sha512";

        public const string SHA256AlgorithmName = "SHA256";

        public const string MainFrameName = "main";

        public static class SessionTypes
        {
            /// <summary>The session the sessions module creates for what names no other.</summary>
            public const string Default = "DefaultSession";
        }
    }

    public static class HardcodedExtensions
    {
        /// <summary>File extensions (without dot) that get the product's own icon; the repo names none.</summary>
        public static readonly string[] IconExtensions = new string[0];
    }
}
