/*
 * Combines the STP configuration and all port details, each fetched by its own sub-command, into
 * one StpStatus.
 */
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Internal;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetStpStatus : Command<StpStatus>
	{
		public override StpStatus Execute()
		{
			return new StpStatus
			{
				Configuration = Exec(new GetStpConfiguration()),
				AvailablePorts = Exec(new GetPortDetails()).Values.ToList()
			};
		}
	}
}
