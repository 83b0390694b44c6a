namespace DorroZa.Cli.TaldeVik.Commands
{
    public enum SetVlanConfigurationsResults
    {
        Success,
        PortsWereMoved
    }
}
