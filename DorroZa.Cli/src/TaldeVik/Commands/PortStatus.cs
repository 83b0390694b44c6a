/*
 * Immutable pair of a port's enabled flag and its link-up state.
 */
namespace DorroZa.Cli.TaldeVik.Commands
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
