/*
 * Reads the FRNT configuration for the given port set from /config and, if one is found, adds its
 * couplings. The session is returned to the root context in every case.
 */
using System;
using System.Collections.Generic;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.Eth;
using DorroZa.Cli.TaldeVik.Commands.Internal.Frnt;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetFrntConfiguration : Command<FrntConfiguration>
	{
		private readonly ISet<SingleTaldeVikPortName> m_allPorts;

		public GetFrntConfiguration(ISet<SingleTaldeVikPortName> allPorts)
		{
			// A null port set is rejected before any command runs.
			if (allPorts == null) throw new ArgumentNullException(nameof(allPorts));
			m_allPorts = allPorts;
		}

		public override FrntConfiguration Execute()
		{
			GoToContext("/config");
			try
			{
				FrntConfiguration frntConfiguration = Exec(new ShowFrnt(m_allPorts));
                // ShowFrnt must leave the session in /config; it is then left before GetCouplings
                // runs.
                ContextMustBe("/config");
                AbortContext(ignoreEndContext: false);
				if (frntConfiguration != null)
				{
					frntConfiguration.Coupling = Exec(new GetCouplings(m_allPorts));
				}
				return frntConfiguration;
			}
			finally
			{
				while (Session.CurrentContext.Path != "/") AbortContext(ignoreEndContext: false);
			}
		}
	}
}
