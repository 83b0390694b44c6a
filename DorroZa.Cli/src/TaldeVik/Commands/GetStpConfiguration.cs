/*
 * Reads the spanning-tree settings from /config with ShowStp and, only when that returns a result,
 * fills its Ports from ShowStpPort; the finally block leaves /config again.
 */
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Cli.TaldeVik.Commands.Internal.Stp;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetStpConfiguration : Command<StpConfiguration>
	{
		public override StpConfiguration Execute()
		{
			GoToContext("/config");
			try
			{
				var result = Exec(new ShowStp());
				if (result != null)
				{
					CheckCancellation();
					result.Ports = Exec(new ShowStpPort());
				}
				return result;
			}
			finally
			{
				Exec(new AbortContext(false));
			}
		}

	}
}
