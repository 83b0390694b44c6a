/*
 * Writes the spanning-tree bridge priority from the given configuration as a single command run in
 * the /config/spanning-tree context.
 */
using DorroZa.Cli.TaldeVik.Commands.Dto;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Stp
{
    /// <summary>
    /// Writes the global spanning-tree settings in the spanning-tree context.
    /// </summary>
    public class SetStp : Command
    {
        private readonly StpConfiguration m_configuration;

        public SetStp(StpConfiguration configuration)
        {
            m_configuration = configuration;
        }

        public override void Execute()
        {
            // Enabled is not sent here; only BridgePriority reaches the device.
            ExecNoOutput($"priority {m_configuration.BridgePriority}", "/config/spanning-tree", "/config/spanning-tree");
        }
    }
}
