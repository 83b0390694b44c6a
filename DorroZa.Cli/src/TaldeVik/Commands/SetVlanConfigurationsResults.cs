namespace DorroZa.Cli.TaldeVik.Commands
{
    public enum SetVlanConfigurationsResults
    {
        Success,
        PortsWereMoved,
        /// <summary>
        /// The settings were saved, but the device reported a problem activating them.
        /// </summary>
        ActivationProblem
    }
}
