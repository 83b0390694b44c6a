/*
 * Reads one VLAN's settings by entering its context, running "show" and parsing the output lines
 * into a Details object. Each output line is tried against five regular expressions, and each
 * match fills one field: IGMP snooping, priority, 802.1X instance, its port exclusion list and MAC
 * auth instance. A field whose line never appears keeps its default value, except the exclusion
 * list, which starts empty. The finally block backs the session out of the VLAN context and then
 * out of /config, so the caller's context is not left inside the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Vlan
{
    /// <summary>Gets the details about a VLAN.</summary>
    public class GetVlanDetails : Command<Details>
    {
        private readonly uint m_vid;

        /// <summary>Initializes a new instance of the <see cref="GetVlanDetails">Get VLAN Details Command</see> class.</summary>
        public GetVlanDetails(uint vid)
        {
            m_vid = vid;
        }

        /// <summary>Performs the actual execution.</summary>
        /// <returns>The details of the VLAN.</returns>
        public override Details Execute()
        {
            var path = string.Format("/config/vlan-{0}", m_vid);
            // The command is space separated, while the expected end context uses the slash path
            // form, such as "config vlan 7" ending at "/config/vlan-7".
            GoToContext(string.Format("config vlan {0}", m_vid), path);
            try
            {
                // The output is parsed before the finally block runs, so any parse exception still
                // leaves the context cleanup below in effect.
                return ParseOutput(Exec("show", path, path));
            }
            finally
            {
                if (Session.CurrentContext.Path == path)
                {
                    AbortContext();
                }
                // A second abort runs only when the first one left the session at /config, taking
                // it one level further up.
                if (Session.CurrentContext.Path == "/config")
                {
                    AbortContext();
                }
            }
        }

        private Details ParseOutput(IEnumerable<string> lines)
        {
            // Starting with an empty list means a VLAN whose output has no exclusion line reports
            // no excluded ports rather than null.
            var details = new Details()
            {
                Dot1xExclusionPorts = new List<BasePortName>()
            };
            // Each line goes through every parser; a line matches at most the pattern it belongs
            // to, and a later matching line overwrites an earlier value.
            foreach (var line in lines)
            {
                CheckCancellation();
                PossiblyGetIgmpSnooping(details, line);
                PossiblyGetPriority(details, line);
                PossiblyGetDot8021XEnabled(details, line);
                PossiblyGetDot8021XExclusionList(details, line);
                PossiblyGetMacAuthEnabled(details, line);
            }
            return details;
        }

        private void PossiblyGetIgmpSnooping(Details details, string line)
        {
            var match = s_rxIgmpSnooping.Match(line);
            if (!match.Success)
            {
                return;
            }
            // The regex only admits "enabled" or "disabled", so anything but "enabled" in any
            // casing means false.
            details.IgmpSnoopingEnabled = match.Groups["value"].Value.Equals("enabled", StringComparison.OrdinalIgnoreCase);
        }

        private void PossiblyGetPriority(Details details, string line)
        {
            var match = s_rxPriority.Match(line);
            if (!match.Success)
            {
                return;
            }
            // Lowercasing lets "Disabled" from the regex, which ignores case, reach the "disabled"
            // case; a digit 0 to 7 becomes that priority, and -1 stands for no priority, matching
            // what CreateVlan sends as "no priority".
            switch (match.Groups["value"].Value.ToLower())
            {
                case "disabled":
                    details.Priority = -1;
                    break;
                case "0": case "1": case "2": case "3": case "4": case "5": case "6": case "7":
                    // For "Priority : 3" the group is "3" and Priority becomes 3.
                    details.Priority = int.Parse(match.Groups["value"].Value);
                    return;
                default:
                    details.Priority = -1;
                    break;
            }
        }

        private void PossiblyGetMacAuthEnabled(Details details, string line)
        {
            var match = s_rxMacAuth.Match(line);
            if (!match.Success)
            {
                return;
            }
            var v = match.Groups["value"].Value.ToLower();
            // "Disabled" in any casing clears the instance to null; otherwise the group holds only
            // digits, so "Mac Auth : 2" gives instance 2.
            if (v == "disabled")
            {
                details.MacAuthInstance = null;
                return;
            }
            details.MacAuthInstance = uint.Parse(match.Groups["value"].Value);
        }

        private void PossiblyGetDot8021XEnabled(Details details, string line)
        {
            var match = s_rxDot8021X.Match(line);
            if (!match.Success)
            {
                return;
            }
            var v = match.Groups["value"].Value.ToLower();
            // Same handling as MAC auth: "Disabled" gives null and a digit run gives that instance
            // number.
            if (v == "disabled")
            {
                details.Dot8021xInstance = null;
                return;
            }
            details.Dot8021xInstance = uint.Parse(match.Groups["value"].Value);
        }

        private void PossiblyGetDot8021XExclusionList(Details details, string line)
        {
            var match = s_rxDot8021XExclusionPorts.Match(line);
            if (!match.Success)
            {
                return;
            }

            try
            {
                // The port list is captured up to the first "[" and trimmed before being parsed
                // for the device's OS version.
                var rawHelp = match.Groups["portList"].Value.Trim();
                details.Dot1xExclusionPorts = PortNameParser.ParseTaldeVikPorts(rawHelp, OsVersion).ToList();
            }
            catch (FormatException e)
            {
                // A malformed port list is reported as a command error that carries the offending
                // output line.
                throw new CommandErrorException(e.Message, new string[] { line });
            }
        }

        /// <summary>
        /// All patterns ignore case and are anchored at the start of a line, allowing leading
        /// whitespace and spaces around the colon.
        /// </summary>
        private static readonly Regex s_rxIgmpSnooping = new Regex(@"^\s*IGMP\s*\:\s*(?<value>enabled|disabled)\s*.*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_rxPriority = new Regex(@"^\s*Priority\s*\:\s*(?<value>Disabled|[0-7]).*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_rxMacAuth = new Regex(@"^\s*Mac Auth\s*\:\s*(?<value>Disabled|[0-9]+).*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_rxDot8021X = new Regex(@"^\s*802.1X Auth\s*\:\s*(?<value>Disabled|[0-9]+).*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_rxDot8021XExclusionPorts = new Regex(@"^\s*except port auth\s*\:\s* (?<portList>[^\[]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
