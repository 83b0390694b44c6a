/*
 * A base class for resource providers that turns resource names into WPF pack URIs inside a given
 * assembly.
 */
using System;
using System.Reflection;

namespace VendorBranding
{
    public abstract class VendorResourcesBase
    {
        private readonly string m_resourceAssemblyName;

        protected VendorResourcesBase(Assembly resourceAssembly) {
            if (resourceAssembly == null) {
                throw new ArgumentNullException(nameof(resourceAssembly));
            }
            // Only the assembly's simple name is kept, because that is all the pack URI needs.
            m_resourceAssemblyName = resourceAssembly.GetName().Name;
        }

        protected Uri GetImageUri(string name, string type, string extension = ".png") {
            return new Uri(string.Format("pack://application:,,,/{0};component/Resources/{1}{2}{3}", m_resourceAssemblyName, type, name, extension));
        }
    }
}
