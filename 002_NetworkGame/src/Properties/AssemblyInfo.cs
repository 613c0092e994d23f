using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ZalteVan.Tests")]
