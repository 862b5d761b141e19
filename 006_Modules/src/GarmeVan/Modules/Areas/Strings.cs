namespace GarmeVan.Modules.Areas
{
    /// <summary>Labels of the work area's dispatcher calls (shown in dispatcher diagnostics).</summary>
    internal static class Strings
    {
        internal const string UtilityDispatcherDescription = "WorkArea app bar";
        internal const string ActionInitializeToplevelAppBar = "Initialize the toplevel app bar";
        internal const string ReasonInitializeToplevelAppBar = "WorkArea";
    }
}
