/*
 * Reads whether OSPF and RIP are active and, for each VLAN interface, which authentication each
 * protocol uses, by stepping through device CLI contexts. The port set comes from the constructor
 * or, when that is null, from the keys of GetPortDetails, and it feeds GetVlanSummaries.
 * GetEnabledProtocols checks /config/router first. Then each VLAN's interface context and its ospf
 * or rip subcontext is entered, and GetRouterAuthentication parses the output there. Each
 * GoToContext is paired with an AbortContext, and the finally block unwinds to the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Cli.Commands;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Cli.TaldeVik.Commands.Internal.Vlan;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetRouterSettings : Command<RouterSettings> 
	{

		private readonly ISet<SingleTaldeVikPortName> m_allPorts;

		public GetRouterSettings(ISet<SingleTaldeVikPortName> allPorts)
		{
			m_allPorts = allPorts;	
		}

		public override RouterSettings Execute()
		{
			var allPorts = m_allPorts ?? new HashSet<SingleTaldeVikPortName>(Exec(new GetPortDetails()).Keys);

			var vlanSummaries = Exec (new GetVlanSummaries (allPorts));

			CheckCancellation ();
			GoToContext ("/config");
			try
			{
				RoutingProtocol enabledProtocols = GetEnabledProtocols ();
				RouterSettings settings = new RouterSettings {
					OspfSettings = new OspfSettings {
						IsEnabled = enabledProtocols.HasFlag (RoutingProtocol.Ospf),
						AuthSettingsPerInterface = new Dictionary<string, RouterAuthentication> ()
					},
					RipSettings = new RipSettings {
						IsEnabled = enabledProtocols.HasFlag (RoutingProtocol.Rip),
						AuthSettingsPerInterface = new Dictionary<string, RouterAuthentication> ()
					}
				};

				// With neither protocol active, no interface is visited and both dictionaries stay
				// empty.
				if (settings.OspfSettings.IsEnabled || settings.RipSettings.IsEnabled) {	
					foreach (Summary vlan in vlanSummaries) {
						CheckCancellation ();
						GoToContext (string.Format ("iface {0}", vlan.Name), string.Format ("/config/iface-{0}", vlan.Name));

						if (settings.OspfSettings.IsEnabled) {
							GoToContext ("ospf", string.Format ("/config/iface-{0}/ospf", vlan.Name));
							// The VLAN name is the dictionary key, so Add throws if two summaries
							// share a name.
							settings.OspfSettings.AuthSettingsPerInterface.Add (vlan.Name, GetRouterAuthentication ());
							// Leaving the ospf subcontext returns to the interface context, which
							// is checked before the rip step enters its own subcontext.
							AbortContext (false);
							ContextMustBe(string.Format ("/config/iface-{0}",vlan.Name));
						}

						if (settings.RipSettings.IsEnabled) {
							GoToContext("rip", string.Format ("/config/iface-{0}/rip", vlan.Name));
							settings.RipSettings.AuthSettingsPerInterface.Add (vlan.Name, GetRouterAuthentication ());
							AbortContext (false);
						}
						AbortContext (false);
						ContextMustBe("/config");
					}
				}
				return settings;
			} finally {
				// Runs even after an exception and pops contexts one at a time, so the session
				// ends at / whatever depth was reached.
				while(Session.CurrentContext.Path != "/")
					AbortContext (false);
			}
		}

		private RoutingProtocol GetEnabledProtocols()
		{
			GoToContext ("router", "/config/router");
			try {
				RoutingProtocol enabledProtocols = RoutingProtocol.None;
				// Only the first output line is checked, and any text other than the "No active"
				// message counts as enabled.
				if (!Exec ("show ospf").First ().StartsWith ("No active OSPF", StringComparison.OrdinalIgnoreCase)) {
					enabledProtocols |= RoutingProtocol.Ospf;
				}
				if (!Exec ("show rip").First ().StartsWith ("No active RIP", StringComparison.OrdinalIgnoreCase)) {
					enabledProtocols |= RoutingProtocol.Rip;
				}
				return enabledProtocols;
			} finally {
				AbortContext (false);
			}
		}

		private RouterAuthentication GetRouterAuthentication()
		{
			const StringComparison comp = StringComparison.OrdinalIgnoreCase;
			var output = Exec ("show auth");
			// Only the first line is parsed; the full output is passed along with any error.
			var authLine = output.First ();
			if (authLine.StartsWith ("none", comp))
				return new NoRouterAthentication ();

			//Example string: Type: md5, Key-id: 13, Key: somesecretpw
			var attribKeyValPairs = authLine.Split (',')
				.Select (s => s.Trim ())
				.Select (s => {
					// Each comma-separated part is split on its colon, so "Key-id: 13" gives key
					// "Key-id" and value "13"; keys are then matched case-insensitively.
					var keyVal = s.Split (':').Select (k => k.Trim ()).Take (2).ToArray ();
					return new KeyValuePair<string, string> (keyVal [0], keyVal [1]);
				}).ToDictionary (kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);
			
			string authType;
			if (!attribKeyValPairs.TryGetValue ("type", out authType)) {
				throw new CommandErrorException (string.Format("show auth in router context ({0}) did not contain a type specifier!", Session.CurrentContext.Path), output);
			}

			// For md5, key-id goes through byte.Parse, so a value above 255 throws
			// OverflowException; a missing key-id, key or secret entry throws KeyNotFoundException
			// from the indexer.
			switch (authType.ToLower()) {
			case "md5":
				return new Md5RouterAuthentication 
				{
					KeyId = byte.Parse(attribKeyValPairs["key-id"]),
						Key = attribKeyValPairs["key"]
				};
			case "plain":
				return new PlainTextRouterAuthentication () {
					Secret = attribKeyValPairs["secret"]
				};
			default:
				throw new CommandErrorException (string.Format("auth type {0} is not recognized as valid", authType), output);
			}
		}
	}
}
