namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// A port on a device of unrecognised type.
    /// </summary>
    public interface IUnknownPort : IPort
    {
    }
}
