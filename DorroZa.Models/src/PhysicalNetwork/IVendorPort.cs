namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// A port on a vendor device.
    /// </summary>
    public interface IVendorPort : IPort
    {
    }
}
