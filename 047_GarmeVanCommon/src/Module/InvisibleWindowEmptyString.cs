namespace GarmeVan.Common.Module
{
    public partial class InvisibleWindow
    {
        private const string EmptyString = "";
    }
}
