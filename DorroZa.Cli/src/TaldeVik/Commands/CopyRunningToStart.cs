/*
 * Copies the running configuration to the startup configuration, starting and ending at the root.
 */
namespace DorroZa.Cli.TaldeVik.Commands
{
	public class CopyRunningToStart : Command
	{
		public override void Execute()
		{
			ExecNoOutput("copy running start", "/", "/");
		}
	}
}
