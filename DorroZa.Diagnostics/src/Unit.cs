/*
 * The units in which a measurement's value is expressed.
 */
namespace DorroZa.Diagnostics
{
    public enum Unit
    {
        Count,
        CpuLoad,
        Temperature,
        KiloBytes,
        SnrMargin,
        Dbm,
        Watt,
    }
}
