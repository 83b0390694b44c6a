/*
 * Two-level state, with High declared first and Low second.
 */
namespace DorroZa.Services
{
    public enum PowerState
    {
        High,
        Low,
    }
}
