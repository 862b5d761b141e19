using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Remote.Tests")]
