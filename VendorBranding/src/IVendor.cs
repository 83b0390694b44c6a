/*
 * The root contract that a vendor branding assembly implements. It groups device knowledge,
 * resources, application defaults and menu extensions.
 */
using System.Reflection;
using Autofac;

namespace VendorBranding
{
    public interface IVendor
    {
        string VendorName { get; }
        IDevices Devices { get; }
        Assembly BrandingAssembly { get; }
        string ProductName { get; }
        string WebSiteLabel { get; }
        System.Uri WebSiteUri { get; }
        string ProjectFileExtension { get; }
        string ProjectArchiveFileExtension { get; }
        IVendorApplicationLogic ApplicationLogic { get; }
        IVendorResources Resources { get; }
        IExtensions Extensions { get; }

        /// <summary>
        /// Takes an Autofac IContainer, which is an already-built container, so this runs after
        /// registration is finished.
        /// </summary>
        void Initialize(IContainer container);
    }
}
