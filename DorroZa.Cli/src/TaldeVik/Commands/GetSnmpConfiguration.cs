using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Cli.TaldeVik.Commands.Internal.Snmp;

namespace DorroZa.Cli.TaldeVik.Commands
{
	/// <summary>Read SNMP configuration from a TaldeVik device</summary>
	public class GetSnmpConfiguration : Command<SnmpConfiguration>
	{
		#region Public overrides

		/// <summary>Executes the command on a TaldeVik device.</summary>
		/// <returns><see cref="SnmpConfiguration"/></returns>
		public override SnmpConfiguration Execute()
		{
			// Reading only; the context is aborted afterwards rather than ended, so nothing is
			// applied.
			GoToContext("/config");
			try
			{
				return Exec(new ShowSnmp());
			}
			finally
			{
				// Runs even when reading fails, so the session does not stay inside /config.
				Exec(new AbortContext(false));
			}
		}

		#endregion
	}
}
