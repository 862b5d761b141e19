using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("GarmeVan.Tests")]
