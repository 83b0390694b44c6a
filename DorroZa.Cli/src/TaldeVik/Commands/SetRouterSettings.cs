using System;
using System.Linq;

using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Internal;


namespace DorroZa.Cli.TaldeVik.Commands
{
	/// <summary>Configure router settings on the TaldeVik device.</summary>
	public class SetRouterSettings : Command
	{
		#region Construction

		/// <summary>Create an instance of the command.</summary>
		/// <param name="routerSettings">New router settings</param>
		public SetRouterSettings(RouterSettings routerSettings)
			:base()
		{
			if (routerSettings == null)
				throw new ArgumentNullException("routerSettings");

			Settings = routerSettings; 
		}

		#endregion

		public RouterSettings Settings { get; }

		#region Public overrides

		/// <summary>Executes the command on a TaldeVik device.</summary>
		public override void Execute()
		{
			GoToContext("/config");
			try
			{
				// The enabled set is read once up front, so turning a protocol on or off below
				// does not change what later checks see.
				var enabledProtocols = GetEnabledProtocols();
				if (Settings.OspfSettings.IsEnabled)
				{
					if (!enabledProtocols.HasFlag(RoutingProtocol.Ospf))
						TurnOnRouterProtocol(RoutingProtocol.Ospf);
					foreach(var iface in Settings.OspfSettings.AuthSettingsPerInterface.Keys)
					{
						CheckCancellation();
						// Entering the interface protocol context nests two levels, one for the
						// interface and one for the protocol, which is why two EndContext calls
						// follow.
						GoToContext($"iface {iface} ospf", $"/config/iface-{iface}/ospf");
						SetRouterAuthentication(Settings.OspfSettings.AuthSettingsPerInterface[iface]);
						EndContext();
						EndContext();
					}
				}
				else if (enabledProtocols.HasFlag(RoutingProtocol.Ospf))
					TurnOffRouterProtocol(RoutingProtocol.Ospf);

				if (Settings.RipSettings.IsEnabled)
				{
					if (!enabledProtocols.HasFlag(RoutingProtocol.Rip))
						TurnOnRouterProtocol(RoutingProtocol.Rip);
					foreach (var iface in Settings.RipSettings.AuthSettingsPerInterface.Keys)
					{
						CheckCancellation();
						GoToContext($"iface {iface} rip", $"/config/iface-{iface}/rip");
						SetRouterAuthentication(Settings.RipSettings.AuthSettingsPerInterface[iface]);
						EndContext();
						EndContext();
					}
				}
				else if (enabledProtocols.HasFlag(RoutingProtocol.Rip))
					TurnOffRouterProtocol(RoutingProtocol.Rip);
				// Leaves /config so the copy to the startup configuration runs from the root
				// context.
				EndContext();
				Exec(new CopyRunningToStart());
			}
			finally
			{
				// On any failure every open context is aborted back to the root, discarding
				// unsaved changes instead of leaving the session nested.
				while (Session.CurrentContext.Path != "/")
					AbortContext();
			}
		}
		

		#endregion

		#region Private methods

		/// <summary>
		/// Turn on the specified routing protocol.
		/// This has no effect on the interfaces of the device.
		/// </summary>
		/// <param name="protocol">Routing protocol to turn on</param>
		private void TurnOnRouterProtocol(RoutingProtocol protocol)
		{
			// The protocol token is the lowercased enum name, so Ospf becomes "ospf" and the
			// context entered is /config/router/ospf.
			GoToContext("router", "/config/router");
			var tok = protocol.ToString().ToLower();
			Exec(tok, null, $"/config/router/{tok}");
			// Entering the protocol leaves the session inside its context; both it and the router
			// context must be closed.
			EndContext();
			EndContext();
		}

		/// <summary>
		/// Turns off the specified routing protocol.
		/// This has no effect on the interfaces of the device.
		/// </summary>
		/// <param name="protocol">Routing protocol to turn off</param>
		private void TurnOffRouterProtocol(RoutingProtocol protocol)
		{
			GoToContext("router", "/config/router");
			var tok = protocol.ToString().ToLower();
			// A "no" command does not enter a new context, so only the router context is closed
			// here.
			Exec($"no {tok}", null, null);
			EndContext();
		}

		/// <summary>
		/// Sets the authentication for routers.
		/// This function assumes it is run in a context of an interface with the proper protocol.
		/// </summary>
		/// <param name="routerAuth">Router authentication to use</param>
		private void SetRouterAuthentication(RouterAuthentication routerAuth)
		{
			// Any type other than no-auth or plain text is cast to the MD5 type, so an unknown
			// subtype throws InvalidCastException.
			if (routerAuth is NoRouterAthentication)
			{
				Exec("no auth");
				return;
			}

			var plainRouterAuth = routerAuth as PlainTextRouterAuthentication;
			if (plainRouterAuth != null)
			{
				Exec($"auth plain {plainRouterAuth.Secret}");
				return;
			}

			var md5RouterAuth = (Md5RouterAuthentication)routerAuth;
			Exec($"auth md5 {md5RouterAuth.KeyId} {md5RouterAuth.Key}");
		}

		/// <summary>
		/// Returns the enabled routing protocols.
		/// </summary>
		private RoutingProtocol GetEnabledProtocols()
		{
			GoToContext("router", "/config/router");
			try
			{
				var protocols = RoutingProtocol.None;
				// A protocol counts as active unless the first line of its show output starts with
				// the "No active" message; the match ignores case.
				if (!Exec("show ospf")
					.First()
					.StartsWith("No active OSPF", StringComparison.OrdinalIgnoreCase))
					protocols |= RoutingProtocol.Ospf;

				if (!Exec("show rip")
					.First()
					.StartsWith("No active RIP", StringComparison.OrdinalIgnoreCase))
					protocols |= RoutingProtocol.Rip;

				return protocols;
			}
			finally
			{
				// The router context is only read from here, so it is aborted rather than ended.
				AbortContext();
			}
		}

		#endregion
	}
}
