/*
 * Lists DSL and Ethernet ports from "do show ports" at the root context. For each listed port, it
 * enters that port's configuration to read the enabled flag and pairs it with the link state from
 * the listing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetPortStatuses : Command<IDictionary<SingleTaldeVikPortName, PortStatus>>
	{
		/// <summary>
		/// For example, "ETH 1/2 up" gives type ETH, portName "1/2" and link "up"; a single-letter
		/// prefix such as "A1" is also accepted.
		/// </summary>
		private static readonly Regex s_rxPortStatusLine =
			new Regex(@"^(?<type>DSL|ETH)\s+(?<portName>[A-Z]?\d+(\/\d+)?)\s+(?<link>[^\s]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		public override IDictionary<SingleTaldeVikPortName, PortStatus> Execute()
		{
			var statuses = new Dictionary<SingleTaldeVikPortName, PortStatus>();
			var output = Exec("do show ports", "/", "/");
			foreach(var line in output)
			{
				var matches = s_rxPortStatusLine.Match(line);
				if(matches.Success)
				{
					var type = matches.Groups["type"].Value;
					var portName = matches.Groups["portName"].Value;
					SingleTaldeVikPortName singleTaldeVikPortName;
					if(string.Equals(type, "dsl", System.StringComparison.OrdinalIgnoreCase))
						singleTaldeVikPortName = PortNameParser.ParseSingleTaldeVikPort(portName, PortType.Dsl, OsVersion);
					else
						singleTaldeVikPortName = PortNameParser.ParseSingleTaldeVikPort(portName, PortType.Ethernet, OsVersion);
					var linkStatus = matches.Groups["link"].Value;

					// Only "up", in any case, counts as link up, and Add throws if the listing
					// names the same port twice.
					statuses.Add(singleTaldeVikPortName, GetPortStatus(singleTaldeVikPortName, string.Equals(linkStatus, "up", System.StringComparison.OrdinalIgnoreCase)));
				}
			}
			return statuses;
		}

		private PortStatus GetPortStatus(SingleTaldeVikPortName portName, bool linkUp)
		{
			Exec($"config port {portName.QualifiedName}");
			try
			{
				// Single throws unless exactly one line of "show" starts with "dsl " or "eth ".
				var isTypeEnabledLine = Exec("show").Single(l => l.StartsWith("dsl ", System.StringComparison.OrdinalIgnoreCase) || l.StartsWith("eth ", System.StringComparison.OrdinalIgnoreCase));
				// The port counts as enabled when the third whitespace-separated token is "yes".
				var enabled = string.Equals(isTypeEnabledLine.Split(new[] {' '}, System.StringSplitOptions.RemoveEmptyEntries)[2], "yes", System.StringComparison.OrdinalIgnoreCase);
				return new PortStatus(enabled, linkUp);
			}
			finally
			{
				while (Session.CurrentContext.Path != "/") AbortContext(ignoreEndContext: true);
			}
		}
	}
}
