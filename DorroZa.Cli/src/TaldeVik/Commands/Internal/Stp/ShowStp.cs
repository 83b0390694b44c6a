using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Stp
{
    /// <summary>
    /// Reads the global spanning-tree settings. Starts and ends in /config; returns null when
    /// spanning tree is not configured on the device. Ports are read by ShowStpPort.
    /// </summary>
    public class ShowStp : Command<StpConfiguration>
    {
        private static readonly Regex s_rxPriority = new Regex(@"^\s*Priority\s*:\s*(?<value>[0-9]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public override StpConfiguration Execute()
        {
            // Entering the context activates spanning tree when it was off; the abort below
            // undoes that.
            var enterOutput = Exec("spanning-tree", "/config", "/config/spanning-tree");
            try
            {
                if (enterOutput.Count > 0 && enterOutput[0].StartsWith("Activating spanning-tree", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                return ParseOutput(Exec("show", "/config/spanning-tree", "/config/spanning-tree"));
            }
            finally
            {
                if (Session.CurrentContext.Path == "/config/spanning-tree")
                {
                    AbortContext();
                }
            }
        }

        private StpConfiguration ParseOutput(IList<string> lines)
        {
            foreach (var line in lines)
            {
                var match = s_rxPriority.Match(line);
                if (match.Success)
                {
                    return new StpConfiguration
                    {
                        Enabled = true,
                        BridgePriority = int.Parse(match.Groups["value"].Value)
                    };
                }
            }

            throw new CommandErrorException("No bridge priority in spanning-tree output", lines);
        }
    }
}
