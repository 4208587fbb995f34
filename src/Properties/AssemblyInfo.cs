using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("4.3")]
[assembly: InternalsVisibleTo("JalraLin.Tests")]
