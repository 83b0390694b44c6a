namespace DorroZa.Cli.TaldeVik.Commands.Internal.Stp
{
    /// <summary>
    /// Removes the spanning-tree settings, which turns spanning tree off; runs in /config.
    /// </summary>
    public class DisableStp : Command
    {
        public override void Execute()
        {
            ExecNoOutput("no spanning-tree", "/config", "/config");
        }
    }
}
