/*
 * The facts about one concrete device that capability and branding lookups depend on.
 */
namespace VendorBranding
{
    public interface IDeviceDescription
    {
        string Family { get; }
        string Model { get; }
        int NumberOfEthernetPorts { get; }
        int NumberOfDslPorts { get; }
        string Version { get; }
        string MacAddress { get; }
    }
}
