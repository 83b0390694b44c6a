/*
 * Reads the port details once, passes their port names to the frnt configuration query, and
 * reports the port details as available ports.
 */
using System.Collections.Generic;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetFrntStatus : Command<FrntStatus>
	{
		public override FrntStatus Execute()
		{
			var allPorts = Exec(new Internal.GetPortDetails());

			return new FrntStatus
			{
				Configuration = Exec(new GetFrntConfiguration(new HashSet<SingleTaldeVikPortName>(allPorts.Keys))),
				AvailablePorts = allPorts.Values
			};
		}
	}
}
