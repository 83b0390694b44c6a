/*
 * Pins down how the vendor's device catalog classifies model names: which are vendor devices and
 * of which family, and which belong to OEM families with their own login and config format. It
 * also fixes which icons, passwords, router-switch and SFP answers follow from model, family and
 * firmware. All tests share one Branding instance, and capability checks get a minimal device
 * description built from the test row.
 */
using DorroZa.Vendor;
using VendorBranding;
using Xunit;

namespace DorroZa.Tests.Vendor
{
    public class BrandingTests
    {
        /// <summary>
        /// Static and read-only, so the catalog is built once for the class; the tests only query
        /// it.
        /// </summary>
        private static readonly IVendor s_vendor = new Branding();

        /// <summary>
        /// Every listed family must get the cfg config format and VLAN editing at firmware 4.16.0.
        /// </summary>
        [Theory]
        [InlineData("V-212", "Viper")]
        [InlineData("rfi-10p", "RedFox")]
        [InlineData("DDW-142", "Wolverine")]
        [InlineData("L110-F2G", "Lynx")]
        [InlineData("FDV-206", "Falcon")]
        [InlineData("QEMU", "Virtual (QEMU)")]
        public void Listed_model_is_a_vendor_device_of_its_family(string model, string family)
        {
            var devices = s_vendor.Devices;

            Assert.True(devices.IsVendorDevice(model));
            Assert.Equal(family, devices.ModelToFamily(model));
            Assert.Equal("cfg", devices.GetConfigFileFormat(model).Extension);
            Assert.True(devices.Capabilities.SupportsVlanEditing(new Description(model, family, "4.16.0")));
        }

        /// <summary>
        /// An unrecognized model maps to an empty family, while OEM models map to their own family
        /// names even though they are not vendor devices.
        /// </summary>
        [Theory]
        [InlineData("XYZ-100", "")]
        [InlineData("MRD-455", "MRD")]
        [InlineData("R-T200", "RT")]
        public void Unknown_or_oem_model_is_no_vendor_device(string model, string family)
        {
            var devices = s_vendor.Devices;

            Assert.False(devices.IsVendorDevice(model));
            Assert.Equal(family, devices.ModelToFamily(model));
            Assert.False(devices.Capabilities.SupportsVlanEditing(new Description(model, family, "4.16.0")));
        }

        [Fact]
        public void Oem_families_get_their_own_access_and_config_format()
        {
            var devices = s_vendor.Devices;

            // ADSL-350 expects the ccd format, an unknown model expects null rather than a default
            // format, and R-T200 expects a different admin user name from V-212.
            Assert.True(devices.IsTalrono("MRD-455"));
            Assert.Equal("ccd", devices.GetConfigFileFormat("ADSL-350").Extension);
            Assert.Null(devices.GetConfigFileFormat("XYZ-100"));
            Assert.True(devices.IsFenbeza("R-T200"));
            Assert.Equal("CLI", devices.AdminUsername("R-T200"));
            Assert.Equal("admin", devices.AdminUsername("V-212"));
        }

        /// <summary>
        /// For V-212 the expected password changes between firmware 4.16.0 and 5.1.0, while MRD-455
        /// keeps the 4.16.0 value even at 5.1.0, so the result depends on both model and version.
        /// </summary>
        [Theory]
        [InlineData("V-212", "5.1.0", "admin")]
        [InlineData("V-212", "4.16.0", "velnotix")]
        [InlineData("MRD-455", "5.1.0", "velnotix")]
        public void Admin_password_follows_model_and_firmware(string model, string version, string password)
        {
            Assert.Equal(password, s_vendor.Devices.AdminPassword(model, DorroZa.Common.Version.Parse(version)));
        }

        /// <summary>
        /// A listed model wins regardless of the other arguments. Otherwise a recognized MAC
        /// prefix, matched regardless of letter case, yields the family's icon when the family is
        /// known and the vendor icon when it is not; any other prefix yields Generic.
        /// </summary>
        [Theory]
        [InlineData("V-212", null, null, "Viper")]
        [InlineData("X-1", "Lynx", "00:07:7C:00:00:01", "Lynx")]
        [InlineData("X-1", "Nope", "00:07:7c:00:00:01", "Velnotix")]
        [InlineData("X-1", "Lynx", "00:11:22:00:00:01", "Generic")]
        public void Device_icon_comes_from_the_table_then_the_embedded_pictures(string model, string family, string mac, string icon)
        {
            Assert.Equal(icon, s_vendor.Devices.DeviceIconName(model, family, mac));
        }

        /// <summary>
        /// Model matching ignores case, as RFI-10P shows, and models sharing a prefix differ by the
        /// digits that follow, as V-212 and V-112 show.
        /// </summary>
        [Theory]
        [InlineData("V-212", true)]
        [InlineData("V-112", false)]
        [InlineData("RFI-10P", true)]
        [InlineData("L210-F2G", true)]
        [InlineData("L110-F2G", false)]
        [InlineData("MRD-455", false)]
        public void Router_switch_follows_the_model_name(string model, bool isRouterSwitch)
        {
            Assert.Equal(isRouterSwitch, s_vendor.Devices.IsRouterSwitch(model));
        }

        /// <summary>
        /// Both the F4G suffix and the family count: Viper gains SFP support only with the suffix,
        /// and Wolverine does not gain it even with the suffix.
        /// </summary>
        [Theory]
        [InlineData("V-212-F4G", "Viper", true)]
        [InlineData("V-212", "Viper", false)]
        [InlineData("DDW-142-F4G", "Wolverine", false)]
        public void Sfp_support_follows_the_family_and_model(string model, string family, bool supportsSfps)
        {
            Assert.Equal(supportsSfps, s_vendor.Devices.Capabilities.SupportsSfps(new Description(model, family, "4.16.0")));
        }

        /// <summary>
        /// Port counts are fixed and the MAC is null, so the rows vary only model, family and
        /// version.
        /// </summary>
        private class Description : IDeviceDescription
        {
            public Description(string model, string family, string version) { Model = model; Family = family; Version = version; }
            public string Family { get; }
            public string Model { get; }
            public int NumberOfEthernetPorts => 8;
            public int NumberOfDslPorts => 0;
            public string Version { get; }
            public string MacAddress => null;
        }
    }
}
