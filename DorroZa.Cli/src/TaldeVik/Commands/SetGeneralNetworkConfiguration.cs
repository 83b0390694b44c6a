/*
 * Sets the default gateway, IP forwarding and DNS servers from "/config/ip", starting and
 * finishing at root. Each argument is a Reference: a null reference leaves that setting alone,
 * while a reference holding a null value removes it. After the changes both contexts are ended
 * back to "/". If a step fails, the finally block aborts whichever of the two contexts is still
 * open.
 */
using DorroZa.Common;
using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Cli.Commands.Exceptions;
using System;
using System.Net;

namespace DorroZa.Cli.TaldeVik.Commands
{
	/// <summary>Configure general network settings on a TaldeVik device.</summary>
	public class SetGeneralNetworkConfiguration : Command
	{
		#region Construction

		/// <summary>Constructor.</summary>
		/// <param name="defaultGatwayAddress">Default gateway to set on the device.</param>
		/// <param name="routingEnabled">Does a device execute routing.</param>
		/// <param name="dnsServer1Address">First DNS server address.</param>
		/// <param name="dnsServer2Address">Second DNS server address.</param>
		public SetGeneralNetworkConfiguration(Reference<IPAddress> defaultGatwayAddress, Reference<bool> routingEnabled, Reference<IPAddress> dnsServer1Address, Reference<IPAddress> dnsServer2Address)
		{
			DefaultGatwayAddress = defaultGatwayAddress;
			RoutingEnabled = routingEnabled;
			DnsServer1Address = dnsServer1Address;
			DnsServer2Address = dnsServer2Address;
		}

		#endregion

		#region Properties		
		
		public Reference<IPAddress> DefaultGatwayAddress
		{
			get;
		}

		public Reference<bool> RoutingEnabled
		{
			get;
		}

		public Reference<IPAddress> DnsServer1Address
		{
			get;
		}

		public Reference<IPAddress> DnsServer2Address
		{
			get;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Override of the command's business logic entry poit.
		/// </summary>
		public override void Execute()
		{
			ContextMustBe("/");
			GoToContext("/config/ip");
			try
			{
				if (DefaultGatwayAddress != null)
					if (DefaultGatwayAddress.Value != null)
					{
						ExecNoOutput($"default-gateway {DefaultGatwayAddress.Value}");
					}
					else
					{
						// Removing a gateway that is not set is accepted: the output may be empty
						// or one line containing "entry not found"; any other output throws.
						var output = Exec("no default-gateway");
						if (output.Count > 1)
							throw new CommandErrorException("Unexpected output", output);
						if (output.Count == 1 && output[0].IndexOf("entry not found", StringComparison.OrdinalIgnoreCase) < 0)
							throw new CommandErrorException("Unexpected output", output);
					}
				if (RoutingEnabled != null)
					ExecNoOutput(RoutingEnabled.Value ? "forwarding" : "no forwarding");
				// If either reference is given, all name servers are cleared first and only
				// non-null values are added back. So passing only server 2 also drops server 1.
				if (DnsServer1Address != null || DnsServer2Address != null)
				{
					ExecNoOutput("no name-server");
					if (DnsServer1Address?.Value != null)
						ExecNoOutput($"name-server {DnsServer1Address.Value}");
					if (DnsServer2Address?.Value != null)
						ExecNoOutput($"name-server {DnsServer2Address.Value}");
				}
				EndContext();
				ContextMustBe("/config");
				EndContext();
				ContextMustBe("/");
			}
			finally
			{
				// Checked innermost first so both levels can be unwound; on success the path is
				// already "/" and neither check fires.
				if (Session.CurrentContext.Path == "/config/ip")
					AbortContext();
				if (Session.CurrentContext.Path == "/config")
					AbortContext();
			}
		}

		#endregion
	}
}
