using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("PetReader_SW")]
[assembly: AssemblyCompany("PetReader")]
[assembly: AssemblyProduct("PetReader_SW")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Tests")]
