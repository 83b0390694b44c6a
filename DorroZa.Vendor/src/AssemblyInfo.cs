using System.Reflection;

// Read through IVendor.BrandingAssembly by the about box, the crash dump and the pre-release check;
// company and product are the names Branding gives.
[assembly: AssemblyCompany("Velnotix")]
[assembly: AssemblyProduct("DorroZa")]
[assembly: AssemblyCopyright("Copyright © Velnotix")]
[assembly: AssemblyInformationalVersion("1.0.0")]
