namespace GarmeVan.Executer
{
    public static class Program
    {
        /// <summary>Started by a host's <see cref="Executer"/>: <c>&lt;name&gt; [Option="value" ...]</c>.</summary>
        public static void Main() => new Module().Run();
    }
}
