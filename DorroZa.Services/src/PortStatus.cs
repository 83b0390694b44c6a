/*
 * Immutable pair of a port's enabled and up states, set once in the constructor.
 */
namespace DorroZa.Services
{
    public class PortStatus
    {
        public PortStatus(bool enabled, bool up)
        {
            Enabled = enabled;
            Up = up;
        }

        public bool Enabled { get; }
        public bool Up { get; }
    }
}
