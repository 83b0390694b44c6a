/*
 * Ends a CLI context with the "end" command, refusing to run while the session is already at the
 * root "/". EndContext uses a caller-supplied timeout and discards output, while
 * EndContextWithOutput returns the output lines. Both target an explicit path when one was passed
 * to the constructor, otherwise the parent of the current context.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Internal
{
    using global::System;
    using global::System.Collections.Generic;

    public class EndContext : Command
    {
        private readonly TimeSpan m_timeout;
        private readonly string m_endContext;

        public EndContext(TimeSpan timeout)
        {
            m_timeout = timeout;
        }

        public EndContext(string endContext, TimeSpan timeout)
        {
            m_endContext = endContext;
            m_timeout = timeout;
        }

        public override void Execute()
        {
            ContextMustNotBe("/");

            // A null m_endContext, which the timeout-only constructor leaves, selects the parent
            // of the current path.
            var endContext = m_endContext ?? ContextPath.GetParent(Session.CurrentContext.Path);

            ExecNoOutputWithSpecificTimeout(m_timeout, "end", null, endContext);
        }
    }

    public class EndContextWithOutput : Command<IList<string>>
    {
        private readonly string m_endContext;

        public EndContextWithOutput()
        {
        }

        public EndContextWithOutput(string endContext)
        {
            m_endContext = endContext;
        }

        public override IList<string> Execute()
        {
            ContextMustNotBe("/");

            var endContext = m_endContext ?? ContextPath.GetParent(Session.CurrentContext.Path);

            return Exec("end", null, endContext);
        }
    }
}
