using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	/// <summary>Configure log server settings on a TaldeVik device.</summary>
	public class SetSyslogConfiguration : Command
	{
		#region Construction

		/// <summary>Constructor.</summary>
		/// <param name="server1Address">First log server address.</param>
		/// <param name="server2Address">Second log server address.</param>
		public SetSyslogConfiguration(Reference<string> server1Address, Reference<string> server2Address)
		{
			Server1Address = server1Address;
			Server2Address = server2Address;
		}

		#endregion

		#region Properties

		/// <summary>Log server address one.</summary>
		public Reference<string> Server1Address { get; }

		/// <summary>Log server address two.</summary>
		public Reference<string> Server2Address { get; }

		#endregion

		#region Public methods

		/// <summary>
		/// Override of the command's business logic entry poit.
		/// </summary>
		public override void Execute()
		{
			ContextMustBe("/");
			GoToContext("/config/logging");
			try
			{
				// Servers are always cleared first, so null references remove all log servers and
				// the given ones replace the old list.
				ExecNoOutput($"no server");
				if (Server1Address?.Value != null)
					ExecNoOutput($"server {Server1Address.Value}");
				if (Server2Address?.Value != null)
					ExecNoOutput($"server {Server2Address.Value}");
				EndContext();
				ContextMustBe("/config");
				EndContext();
				ContextMustBe("/");
			}
			finally
			{
				// Cleanup aborts at most the two levels this command opened.
				if (Session.CurrentContext.Path == "/config/logging")
					AbortContext();
				if (Session.CurrentContext.Path == "/config")
					AbortContext();
			}
		}

		#endregion
	}
}
