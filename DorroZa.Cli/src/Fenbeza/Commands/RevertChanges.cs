/*
 * Issues the bare revert command through Exec and ignores its output.
 */
namespace DorroZa.Cli.Fenbeza.Commands
{
    public class RevertChanges : Command
    {
        public override void Execute()
        {
            Exec("revert");
        }
    }
}
