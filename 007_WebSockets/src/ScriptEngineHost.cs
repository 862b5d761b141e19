using System.IO;

// Stand-in for the host of the licence verification's hidden scripts:
// it has no script resource and runs nothing; each call returns its default.
internal static class ScriptEngineHost
{
    internal static ScriptEngine GetEngine() => new ScriptEngine();

    internal static Stream GetResourceStream() => null;

    internal sealed class ScriptEngine
    {
        internal object ceg(Stream script, string entry, object[] arguments) => null;

        internal void ciz(Stream script, string entry, object[] arguments)
        {
        }
    }
}
