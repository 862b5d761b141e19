namespace GarmeVan.Executer
{
    public partial class Executer
    {
        /// <summary>Executer name from the host's process id and a counter; passed unquoted as the child's first argument.</summary>
        private const string EXECUTER_NAME_FORMAT = "{0}-{1}";

        public const string ARGUMENT_OPTION_ASSEMBLY_PATH = "AssemblyPath";
        public const string ARGUMENT_OPTION_TYPE_NAME = "TypeName";
        public const string ARGUMENT_OPTION_METHOD_NAME = "MethodName";
        public const string ARGUMENT_OPTION_ARGUMENTS = "Arguments";
    }
}
