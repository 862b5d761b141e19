using System.Runtime.CompilerServices;

// The desktop tests drive the screen reader's host-free logic (speech texts, key shortcuts, highlight rings).
[assembly: InternalsVisibleTo("GarmeVan.Tests")]
