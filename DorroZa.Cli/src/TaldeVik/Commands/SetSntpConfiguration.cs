/*
 * Sets or clears the SNTP server and poll interval from "/config/sntp", starting and finishing at
 * root. If a step fails, whichever context is still open is aborted.
 */
using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class SetSntpConfiguration : Command
	{
		public Reference<string> ServerAddress { get; }

		public Reference<ushort> PollInterval { get; }

		public SetSntpConfiguration(Reference<string> ntpServerAddress, Reference<ushort> ntpPollInterval)
		{
			ServerAddress = ntpServerAddress;
			PollInterval = ntpPollInterval;
		}

		public override void Execute()
		{
			ContextMustBe("/");
			GoToContext("/config/sntp");
			try
			{
				// The server entry is cleared first whenever an address reference is given;
				// a null address reference leaves the configured server untouched.
				if (ServerAddress != null)
					ExecNoOutput("no server");
				var hasServerAddress = ServerAddress?.Value != null;
				// A reference holding null removes the server, and the poll interval is then
				// skipped even if given. A null reference keeps the server and still lets the
				// interval be set.
				var removeServerAddress = ServerAddress != null && ServerAddress.Value == null;
				if (hasServerAddress)
					ExecNoOutput($"server {ServerAddress.Value}");
				if (!removeServerAddress && PollInterval != null)
					ExecNoOutput($"poll-interval {PollInterval.Value}");
				EndContext();
				ContextMustBe("/config");
				EndContext();
				ContextMustBe("/");
			}
			finally
			{
				if (Session.CurrentContext.Path == "/config/sntp")
					AbortContext();
				if (Session.CurrentContext.Path == "/config")
					AbortContext();
			}
		}
	}
}
