namespace GarmeVan.Automation
{
    internal static class Program
    {
        private static void Main() => new Module().Run();
    }
}
