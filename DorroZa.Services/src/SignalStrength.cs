/*
 * Signal quality levels ordered from Unstable up to Strong.
 */
namespace DorroZa.Services
{
    public enum SignalStrength
    {
        Unstable,
        Marginal,
        Normal,
        Strong
    }
}
