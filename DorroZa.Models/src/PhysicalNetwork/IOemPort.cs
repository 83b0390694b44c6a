namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// A port on an OEM device.
    /// </summary>
    public interface IOemPort : IPort
    {
    }
}
