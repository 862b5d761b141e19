namespace GarmeVan.Modules.Displays
{
    /// <summary>Labels of the display module's dispatcher calls (the resource class is not in the repo).</summary>
    internal static class Strings
    {
        internal const string SecondsToShowFailureWarning = nameof(SecondsToShowFailureWarning);

        internal const string MissingCitrixAPIWarning = nameof(MissingCitrixAPIWarning);

        internal const string TypeOfWarning = nameof(TypeOfWarning);
    }
}
