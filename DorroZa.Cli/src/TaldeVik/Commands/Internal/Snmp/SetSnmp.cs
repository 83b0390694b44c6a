using DorroZa.Cli.TaldeVik.Commands.Dto;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Snmp
{
    /// <summary>
    /// Writes the communities and trap hosts in the snmp context; a null value removes that
    /// setting. Trap hosts are cleared first, so the given ones replace the old list.
    /// </summary>
    public class SetSnmp : Command
    {
        private readonly SnmpConfiguration m_configuration;

        public SetSnmp(SnmpConfiguration configuration)
        {
            m_configuration = configuration;
        }

        public override void Execute()
        {
            ContextMustBe("/config/snmp");

            SetCommunity("read-community", m_configuration.ReadOnlyCommunity);
            SetCommunity("write-community", m_configuration.ReadWriteCommunity);
            SetCommunity("trap-community", m_configuration.TrapCommunity);

            ExecNoOutput("no trap-host");
            foreach (var trapHost in new[] { m_configuration.TrapHost1, m_configuration.TrapHost2, m_configuration.TrapHost3 })
            {
                if (trapHost != null)
                {
                    ExecNoOutput($"trap-host {trapHost}");
                }
            }
        }

        private void SetCommunity(string setting, string community)
        {
            ExecNoOutput(community == null ? $"no {setting}" : $"{setting} {community}");
        }
    }
}
