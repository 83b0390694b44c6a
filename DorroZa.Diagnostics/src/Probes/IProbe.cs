namespace DorroZa.Diagnostics.Probes
{
    /// <summary>
    /// Produces the values of one measurement. The processor polls the probes that are also
    /// ISnmpProbe.
    /// </summary>
    public interface IProbe
    {
    }
}
