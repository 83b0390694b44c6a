/*
 * Applies per-port Ethernet settings from the "/config" context and then saves the running config
 * to startup. Each port gets its own port context, where speed, ingress limit, egress shaping and
 * enable state are sent before "end" leaves it. A final "end" returns to root before the save. If
 * any step fails, contexts are aborted until the session is back at "/".
 */
using System;
using System.Text;
using DorroZa.Cli.TaldeVik.Commands.Dto.Eth;
using DorroZa.Cli.TaldeVik.Commands.Internal;

namespace DorroZa.Cli.TaldeVik.Commands
{
	using Configuration = DorroZa.Cli.TaldeVik.Commands.Dto.Eth.Configuration;
	/// <summary>Configure Ethernet layer settings on a TaldeVik device.</summary>
	public class SetEthConfiguration : Command
	{
		#region Constructor

		/// <summary>Constructor.</summary>
		/// <param name="configuration">Ethernet configuration</param>
		public SetEthConfiguration(Configuration configuration)
		{
			if (configuration == null)
				throw new ArgumentNullException(nameof(configuration));
			ConfigurationValues = configuration;
		}

		#endregion

		#region Properties

		/// <summary>Configuration values to apply to the device.</summary>
		public Configuration ConfigurationValues { get; }

		#endregion
		#region Public methods

		/// <summary>Executes the command on a TaldeVik device.</summary>
		public override void Execute()
		{
			GoToContext("/config");
			try
			{
				foreach (var portConfiguration in ConfigurationValues.Ports)
				{
					// Each port must start at "/config"; the "end" at the bottom of the loop
					// returns it there.
					ContextMustBe("/config");
					Exec("port " + portConfiguration.PortName.QualifiedName);
					Exec("speed " + portConfiguration.Speed);
					// A null IngressLimit sends "no rate-limit"; otherwise the limit is followed
					// by the match list, e.g. "rate-limit X match bc,mc".
					Exec(portConfiguration.IngressLimit != null ? $"rate-limit {portConfiguration.IngressLimit} match {MatchList(portConfiguration.IngressLimit)}" : "no rate-limit");
					Exec(portConfiguration.EgressLimit != null ? $"traffic-shaping {portConfiguration.EgressLimit}" : "no traffic-shaping");
					Exec(portConfiguration.IsEnabled ? "enable" : "no enable");
					ExecNoOutput("end");
				}
				// This final "end" leaves "/config" and is given an explicit two-minute timeout.
				ExecNoOutputWithSpecificTimeout(TimeSpan.FromMinutes(2), "end");
				ContextMustBe("/");
				Exec(new CopyRunningToStart());
			}
			finally
			{
				while(Session.CurrentContext.Path != "/")
					AbortContext();
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Builds a comma-joined list: Broadcast|Multicast gives "bc,mc"; exactly All, or none of
		/// the three flags, gives "all".
		/// </summary>
		private string MatchList(IngressPortSpeedLimit ingressLimit)
		{
			if (ingressLimit.PacketMatch == IngressPacketMatch.All)
				return "all";

			var sb = new StringBuilder();

			if (ingressLimit.PacketMatch.HasFlag(IngressPacketMatch.Broadcast))
				sb.AppendFormat("{0}bc", sb.Length > 0 ? "," : "");
			if (ingressLimit.PacketMatch.HasFlag(IngressPacketMatch.Multicast))
				sb.AppendFormat("{0}mc", sb.Length > 0 ? "," : "");
			if (ingressLimit.PacketMatch.HasFlag(IngressPacketMatch.UnknownUnicast))
				sb.AppendFormat("{0}u-uni", sb.Length > 0 ? "," : "");

			return sb.Length > 0 ? sb.ToString() : "all";
		}

		#endregion
	}
}
