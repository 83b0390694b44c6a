/*
 * Runs a subclass's DoExecute writes and then, only when apply was requested, issues apply. The
 * second constructor flag chooses between Exec and a bare Session.SendCommand.
 */
namespace DorroZa.Cli.Fenbeza.Commands
{
    public abstract class SetterCommand : Command
    {
        private readonly bool m_apply;
        private readonly bool m_waitForApplyResponse;

        protected abstract void DoExecute();

        /// <summary>
        /// waitForApplyResponse defaults to true and has no effect when apply is false.
        /// </summary>
        protected SetterCommand(bool apply, bool waitForApplyResponse = true)
        {
            m_apply = apply;
            m_waitForApplyResponse = waitForApplyResponse;
        }

        public override void Execute()
        {
            DoExecute();
            if (m_apply)
            {
                if (m_waitForApplyResponse)
                {
                    Exec("apply");
                }
                else
                {
                    Session.SendCommand("apply");
                }
            }
        }
    }
}
