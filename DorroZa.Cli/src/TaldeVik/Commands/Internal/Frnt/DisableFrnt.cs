namespace DorroZa.Cli.TaldeVik.Commands.Internal.Frnt
{
    /// <summary>
    /// Removes the FRNT settings, which turns the ring off; runs in /config.
    /// </summary>
    public class DisableFrnt : Command
    {
        public override void Execute()
        {
            ExecNoOutput("no frnt", "/config", "/config");
        }
    }
}
