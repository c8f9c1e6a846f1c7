using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Quabevia.Licensing.Tests")]
