/*
 * Whether an alarm is raised; Unknown is the zero value and so the default.
 */
namespace DorroZa.Models.PhysicalNetwork
{
    public enum AlarmState
    {
        Unknown,

        Yes,

        No
    }
}
