namespace DorroZa.Cli.TaldeVik.Commands.Internal
{
    /// <summary>Execute a command that leaves the current context.</summary>
    public class LeaveContext : Command
    {
        private readonly bool m_noWait;
        /// <summary>Initializes a new instance of the <see cref="LeaveContext">Leave Context Command</see> class.</summary>
        public LeaveContext(bool noWait = false)
        {
            m_noWait = noWait;
        }

        /// <summary>Performs the actual execution.</summary>
        public override void Execute()
        {
            // Leave is never valid at the root context.
            ContextMustNotBe("/");
            if (m_noWait)
            {
                // With noWait the session may close after leave, so end of stream is tolerated
                // instead of waiting for output.
                ExecPossiblyExpectEof("leave");
                return;
            }
            ExecNoOutput("leave");
        }
    }
}
