namespace GarmeVan.Modules.Contracts.Areas.Data
{
    /// <summary>Areas whose names the runtime's windows name as parents.</summary>
    public enum BuiltInAreas
    {
        Desktop,
    }
}
