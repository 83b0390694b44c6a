namespace DorroZa.Cli.TaldeVik.Commands.Internal.Snmp
{
    /// <summary>
    /// Removes the SNMP settings, which turns the SNMP agent off; runs in /config.
    /// </summary>
    public class DisableSnmp : Command
    {
        public override void Execute()
        {
            ExecNoOutput("no snmp", "/config", "/config");
        }
    }
}
