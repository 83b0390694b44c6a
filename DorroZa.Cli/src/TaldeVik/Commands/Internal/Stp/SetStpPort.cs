/*
 * Builds the stp-port context path from the configured port and sends both settings there, each in
 * its plain or "no" form.
 */
using DorroZa.Cli.TaldeVik.Commands.Dto;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Stp
{
    /// <summary>
    /// Writes one port's spanning-tree settings; runs in that port's stp-port context.
    /// </summary>
    public class SetStpPort : Command
    {
        private readonly StpPortConfiguration m_configuration;

        public SetStpPort(StpPortConfiguration configuration)
        {
            m_configuration = configuration;
        }

        public override void Execute()
        {
            var contextPath = $"/config/spanning-tree/stp-port-{m_configuration.PortName.PortToContextString()}";
            // Both lines are always sent, so each setting is written explicitly rather than left
            // as it was.
            ExecNoOutput(m_configuration.Enabled ? "enable" : "no enable", contextPath, contextPath);
            ExecNoOutput(m_configuration.AdminEdge ? "admin-edge" : "no admin-edge", contextPath, contextPath);
        }
    }
}
