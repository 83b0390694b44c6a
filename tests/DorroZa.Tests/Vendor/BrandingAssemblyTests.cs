/*
 * Checks that the attributes of the vendor's branding assembly agree with the vendor's own names
 * and version, and that the metadata service built from the same vendor does not report prerelease
 * software.
 */
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Vendor;
using VendorBranding;
using Xunit;

namespace DorroZa.Tests.Vendor
{
    public class BrandingAssemblyTests
    {
        [Fact]
        public void Branding_assembly_names_its_version_company_product_and_copyright()
        {
            IVendor vendor = new Branding();
            IAssemblyQuery query = new AssemblyQueryFactory().Create(vendor.BrandingAssembly);

            Assert.Equal(vendor.VendorName, query.Company);
            Assert.Equal(vendor.ProductName, query.Product);
            Assert.Contains(vendor.VendorName, query.Copyright);
            Assert.False(string.IsNullOrEmpty(query.InformationalVersion));
            Assert.False(new ApplicationMetaDataService(vendor, new AssemblyQueryFactory()).IsPrereleaseSoftware);
        }
    }
}
