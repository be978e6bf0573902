using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Elster.Tests")]
