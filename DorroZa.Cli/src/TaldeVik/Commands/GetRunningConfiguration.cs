/*
 * Returns the show running-config output lines joined with CRLF.
 */
namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetRunningConfiguration : Command<string>
	{
		public override string Execute()
		{
			return string.Join("\r\n", Exec("show running-config", null, null));
		}
	}
}
