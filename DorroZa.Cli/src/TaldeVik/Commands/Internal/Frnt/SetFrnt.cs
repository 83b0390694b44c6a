/*
 * Sends the FRNT settings as a fixed sequence of commands, each run in and ending in frnt-1. The
 * mode goes first, then the ring ports, then a full reset of couplings followed by one command per
 * uplink. The context is checked once up front, so the caller must already have entered frnt-1.
 */
using System;
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Frnt
{
    /// <summary>
    /// Writes mode, ring ports and coupling uplinks in the frnt-1 context. Couplings are cleared
    /// first, so the given uplinks replace the old ones.
    /// </summary>
    public class SetFrnt : Command
    {
        private const string FrntContext = "/config/frnt-1";
        private readonly FrntConfiguration m_configuration;

        public SetFrnt(FrntConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            m_configuration = configuration;
        }

        public override void Execute()
        {
            ContextMustBe(FrntContext);

            // Any other mode value sends no mode command, leaving the device's mode as it was.
            switch (m_configuration.Mode)
            {
                case FrntMode.FocalPoint:
                    ExecNoOutput("mode focal-point", FrntContext, FrntContext);
                    break;
                case FrntMode.Member:
                    ExecNoOutput("mode member", FrntContext, FrntContext);
                    break;
            }

            // The M-port comes first, as "show" lists it.
            var ringPorts = new[] { m_configuration.PortMName, m_configuration.PortNName }.Where(p => p != null).ToArray();
            // Null ports are dropped first. With both set, the command lists M's qualified name, a
            // comma, then N's; with only one set, just that one is listed; with neither, "no
            // ring-ports" is sent.
            ExecNoOutput(ringPorts.Any() ? $"ring-ports {string.Join(",", ringPorts.Select(p => p.QualifiedName))}" : "no ring-ports", FrntContext, FrntContext);

            // Sent even when Coupling is null, so a null Coupling ends with no uplinks at all.
            ExecNoOutput("no coupling", FrntContext, FrntContext);
            if (m_configuration.Coupling != null)
            {
                foreach (var uplink in m_configuration.Coupling.Uplinks)
                {
                    // A cancellation here leaves the couplings already cleared and only some
                    // uplinks written.
                    CheckCancellation();
                    ExecNoOutput($"coupling {uplink.PortName.QualifiedName} priority {uplink.Priority}", FrntContext, FrntContext);
                }
            }
        }
    }
}
