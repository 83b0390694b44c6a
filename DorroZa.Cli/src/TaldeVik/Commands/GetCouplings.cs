using System;
using System.Collections.Generic;
using DorroZa.Cli.TaldeVik.Commands.Internal.Coupling;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetCouplings : Command<Dto.Coupling>
	{
		private readonly ISet<SingleTaldeVikPortName> m_allPorts;

		public GetCouplings(ISet<SingleTaldeVikPortName> allPorts)
		{
			if (allPorts == null)
			{
				throw new ArgumentNullException(nameof(allPorts));
			}

			m_allPorts = allPorts;
		}

		/// <summary>
		/// Enters the first FRNT instance context to read coupling settings.
		/// </summary>
		public override Dto.Coupling Execute()
		{
			ContextMustBe("/");
			GoToContext("/config/frnt", "/config/frnt-1");

			// The finally block returns to root whether reading succeeds or throws.
			try
			{
				return Exec(new ShowCoupling(m_allPorts));
			}
			finally
			{
				// We don't know where we are. We want to end up in the root context to
				// avoid problems with the next commands.
				while (Session.CurrentContext.Path != "/")
				{
					// when we're in the root context abort will fail
					AbortContext(ignoreEndContext: false);
				}
			}
		}
	}
}
