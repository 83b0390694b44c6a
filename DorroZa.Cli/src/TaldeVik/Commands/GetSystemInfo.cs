/*
 * Returns the system information from ShowSys, which must be run at the root context.
 */
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Internal.System;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetSystemInfo : Command<SystemInfo>
	{
		public override SystemInfo Execute()
		{
			ContextMustBe("/");
			return Exec(new ShowSys());
		}
	}
}
