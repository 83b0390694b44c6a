/*
 * Collects MAC-authentication lists. VLAN configurations are fetched first, then "show mac-auth"
 * in /config/aaa is parsed for enabled lists. Each list's entries are read with "show mac-auth
 * {id}", and lists used by a VLAN are flagged. The session is unwound to the root context at the
 * end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.MacAuth;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetMacFilterSettings : Command<MacAuthenticationSettings>
	{
		public override MacAuthenticationSettings Execute()
		{
			var allVlans = Exec(new GetVlanConfigurations());
			GoToContext("/config/aaa");
			try
			{
				var settings = GetEnabledMacAuthLists(Exec("show mac-auth").ToList(), allVlans.AllPorts);
				var list = allVlans.Configurations.Where(c => c.MacAuthInstance.HasValue);
				foreach (var vlan in list)
				{
					// The VLAN's instance number is turned into text so it can be compared with
					// the list Ids, e.g. 3 becomes "3".
					var vlanMacAuthId = vlan.MacAuthInstance.ToString();

					// SingleOrDefault throws if two enabled lists share this Id; a VLAN naming a
					// disabled or absent list is ignored.
					var item = settings.MacAuthList.SingleOrDefault(l => l.Id.Equals(vlanMacAuthId, System.StringComparison.OrdinalIgnoreCase));
					if (item != null) item.IsMacAuthEnabledOnAnyVlan = true;
				}

				return settings;
			}
			finally
			{
				while (Session.CurrentContext.Path != "/") AbortContext(ignoreEndContext: false);
			}
		}

		/// <summary>
		/// Only lines whose second field reads "Enabled" become lists, e.g. "4  Enabled" gives Id
		/// "4". Disabled lists are left out entirely, and each kept list costs one more CLI command
		/// for its details.
		/// </summary>
		private MacAuthenticationSettings GetEnabledMacAuthLists(List<string> macList, IList<Port> allPorts)
		{
			var settings = new MacAuthenticationSettings { MacAuthList = new List<MacAuthList>() };
			foreach (var line in macList)
			{
				var matches = s_rxMacLists.Match(line);
				if (matches.Success && matches.Groups["Enabled"].Value.Equals("Enabled", System.StringComparison.OrdinalIgnoreCase))
				{
					settings.MacAuthList.Add(new MacAuthList
					{
						Id = matches.Groups["Id"].Value,
						IsMacAuthListEnabled = true,
						AddressesPerPort = GetMacListDetails(matches.Groups["Id"].Value, allPorts)
					});
				}
			}

			return settings;
		}

		/// <summary>
		/// Groups the list's MAC wildcards by port. A line with a MAC and a port adds the MAC to
		/// that port. A line with only a MAC adds it to every port in allPorts.
		/// </summary>
		private IDictionary<SingleTaldeVikPortName, List<MacAddressWildcard>> GetMacListDetails(string id, IList<Port> allPorts)
		{
			var results = new Dictionary<SingleTaldeVikPortName, List<MacAddressWildcard>>();

			var macAuthOutput = Exec($"show mac-auth {id}");
			foreach (var line in macAuthOutput)
			{
				var matches = s_rxMacAndPort.Match(line);
				if (matches.Success)
				{
					var portName = PortNameParser.ParseSingleTaldeVikPort(matches.Groups["port"].Value.Trim(), PortType.Ethernet, OsVersion);
					if (results.ContainsKey(portName))
						results[portName].Add(new MacAddressWildcard(matches.Groups["mac"].Value));
					else
						results.Add(portName, new List<MacAddressWildcard> { new MacAddressWildcard(matches.Groups["mac"].Value) });
				}
				else
				{
					// Tried only when the line has no port column.
					var onlyMacMatch = s_rxOnlyMac.Match(line);
					if (onlyMacMatch.Success)
					{
						foreach (var port in allPorts)
						{
							if (results.ContainsKey(port.Name))
								results[port.Name].Add(new MacAddressWildcard(onlyMacMatch.Groups["mac"].Value));
							else
								results.Add(port.Name, new List<MacAddressWildcard> { new MacAddressWildcard(onlyMacMatch.Groups["mac"].Value) });
						}
					}
				}
			}

			return results;
		}

		/// <summary>
		/// An Id of digits followed by a status word.
		/// </summary>
		private static readonly Regex s_rxMacLists = new Regex(@"(?<Id>\d+)\s+(?<Enabled>\w+)",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// Two to six hex octets separated by colons, with "*" allowed as the last octet, followed
		/// by whitespace and a port name.
		/// </summary>
		private static readonly Regex s_rxMacAndPort = new Regex(@"(?<mac>([0-9a-f]{2}\:){1,5}(\*|[0-9a-f]{2}))+\s+(?<port>.+\w+)",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		private static readonly Regex s_rxOnlyMac = new Regex(@"(?<mac>([0-9a-f]{2}\:){1,5}(\*|[0-9a-f]{2}))",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
	}
}
