/*
 * Supplies the fixed Velnotix vendor identity: names, web address and project file extensions. The
 * constructor eagerly builds device knowledge, application defaults and image and colour resources
 * from this assembly, so creating Branding also loads the embedded device XML.
 */
using System;
using System.Reflection;
using Autofac;
using VendorBranding;

namespace DorroZa.Vendor
{
	/// <summary>
	/// Provides branding for Velnotix.
	/// </summary>
	public class Branding : IVendor
	{
		public Branding()
		{
			var brandingAssembly = BrandingAssembly = typeof(Branding).Assembly;
			ApplicationLogic = new VendorApplicationLogic();
			Devices = new Devices();
			Resources = new VendorResources(brandingAssembly);
		}


		public virtual Assembly BrandingAssembly { get; }
		public string VendorName => "Velnotix";
		public IDevices Devices { get; }
		public virtual string ProductName => "DorroZa";
		public string WebSiteLabel => "http://www.velnotix.com";
		/// <summary>
		/// A new Uri is parsed from WebSiteLabel on every read.
		/// </summary>
		public Uri WebSiteUri => new Uri(WebSiteLabel);
		public string ProjectFileExtension => "xml";
		public string ProjectArchiveFileExtension => "nprj";
		public IVendorApplicationLogic ApplicationLogic { get; }
		public IVendorResources Resources { get; }
		public virtual IExtensions Extensions => null;
		
		public virtual void Initialize(IContainer container)
		{
		}
	}
}
