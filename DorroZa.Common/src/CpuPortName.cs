namespace DorroZa.Common
{
    /// <summary>
    /// Marker type carrying no data.
    /// </summary>
    public class CpuPortName : BasePortName
    {
    }
}
