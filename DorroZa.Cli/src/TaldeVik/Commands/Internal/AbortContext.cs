namespace DorroZa.Cli.TaldeVik.Commands.Internal
{
    /// <summary>Execute a command that aborts the current context.</summary>
    public class AbortContext : Command
    {
        private readonly bool m_ignoreEndContext;
        /// <summary>Initializes a new instance of the <see cref="AbortContext">Abort Context Command</see> class.</summary>
        public AbortContext(bool ignoreEndContext = false)
        {
            m_ignoreEndContext = ignoreEndContext;
        }

        /// <summary>Performs the actual execution.</summary>
        public override void Execute()
        {
            ContextMustNotBe("/");
            // Unless told to ignore it, the session is expected to end in the parent of the
            // current context, such as "/config" after aborting "/config/vlan-2".
            ExecNoOutput("abort", null, m_ignoreEndContext ? null : ContextPath.GetParent(Session.CurrentContext.Path));
        }
    }
}
