using System.Reflection;

[assembly: AssemblyVersion("8.9.0.0")]
