/*
 * Three-valued alarm status: unknown, raised (Yes) or not (No).
 */
namespace DorroZa.Services
{
    public enum AlarmState
    {
        Unknown,
        Yes,
        No
    }
}
