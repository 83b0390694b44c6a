using System.Threading;
using DorroZa.Cli.Commands;
using DorroZa.Cli.Commands.Exceptions;

namespace DorroZa.Cli.TaldeVik.Commands
{
	/// <summary>Reboots a TaldeVik device</summary>
	public class Reboot : Command
	{
		#region Public overrides

		/// <summary>
		/// Override of the command's business logic entry poit.
		/// </summary>
		public override void Execute()
		{
			// The device closes the connection on reboot, so end of stream is the expected result.
			ExecExpectEof("reboot", "/");
			Thread.Sleep(1);
		}

		#endregion
	}
}
