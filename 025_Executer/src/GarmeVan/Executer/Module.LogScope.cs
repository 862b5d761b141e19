namespace GarmeVan.Executer
{
    public sealed partial class Module
    {
        /// <summary>The client name the child gives its connection to the host.</summary>
        private string LogScope() => "GarmeVan.Executer";
    }
}
