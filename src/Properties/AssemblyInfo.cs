using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("JalraLin.Tests")]
