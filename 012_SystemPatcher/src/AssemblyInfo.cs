using System.Security;

// 有关程序集的常规信息通过以下
// 特性集控制。更改这些特性值可修改
// 与程序集关联的信息。
[assembly: System.Reflection.AssemblyTitle("GarmeVan.SystemPatcher")]
[assembly: System.Reflection.AssemblyProduct("GarmeVan.SystemPatcher")]
[assembly: System.Reflection.AssemblyVersion("1.12.54.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GarmeVan.Tests")]
