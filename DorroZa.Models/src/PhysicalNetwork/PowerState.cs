/*
 * A power input level; Unknown is the zero value and so the default.
 */
namespace DorroZa.Models.PhysicalNetwork
{
    public enum PowerState
    {
        Unknown,
        Low,
        High
    }
}
