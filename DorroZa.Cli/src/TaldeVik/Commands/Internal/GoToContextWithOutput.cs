using System;
using System.Collections.Generic;

namespace DorroZa.Cli.TaldeVik.Commands.Internal
{
    /// <summary>Execute a command that goes to a context and retrieves the output.</summary>
    public class GoToContextWithOutput : Command<IList<string>>
    {
        private readonly string m_contextPath;

        /// <summary>Initializes a new instance of the <see cref="GoToContextWithOutput">Go To Context Command</see> class.</summary>
        /// <param name="contextPath">The full context of the context to go to.</param>
        public GoToContextWithOutput(string contextPath)
        {
            if (contextPath == null)
            {
                throw new ArgumentNullException("contextPath");
            }

            m_contextPath = contextPath;
        }

        /// <summary>Performs the actual execution.</summary>
        /// <returns>Whatever was output by the command.</returns>
        public override IList<string> Execute()
        {
            // The path is sent as a space-separated command without its leading slash, so
            // "/config/vlan-1" becomes "config vlan-1"; the original path is the context expected
            // afterwards.
            return Exec(m_contextPath.TrimStart('/').Replace('/', ' '), null, m_contextPath);
        }
    }
}
