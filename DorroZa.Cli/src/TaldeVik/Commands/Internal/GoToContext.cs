using System;

namespace DorroZa.Cli.TaldeVik.Commands.Internal
{
    /// <summary>Execute a command that goes to a context.</summary>
    public class GoToContext : Command
    {
        private readonly string m_contextPath;
        private readonly string m_endContextPath;

        /// <summary>Initializes a new instance of the <see cref="GoToContext">Go To Context Command</see> class.</summary>
        /// <param name="contextPath">The full context of the context to go to.</param>
        public GoToContext(string contextPath, string endContextPath, bool replaceSlash) : this(contextPath, endContextPath)
        {
            // Runs after the two-argument constructor, so the default of true holds unless this
            // overload is used.
            m_replaceSlash = replaceSlash;
        }

        private readonly bool m_replaceSlash = true;

        /// <param name="contextPath">The full context of the context to go to.</param>
        public GoToContext(string contextPath)
        {
            if (contextPath == null)
            {
                throw new ArgumentNullException("contextPath");
            }

            m_contextPath = contextPath;
            // By default the command is expected to end in the context it names.
            m_endContextPath = contextPath;
        }

        /// <summary>Initializes a new instance of the <see cref="GoToContext">Go To Context Command</see> class.</summary>
        /// <param name="contextPath">The full context of the context to go to.</param>
        /// <param name="endContextPath">When the command is finished the result is expected to be <c>endContextPath</c>.</param>
        public GoToContext(string contextPath, string endContextPath): this(contextPath)
        {
            if (contextPath == null)
            {
                throw new ArgumentNullException("contextPath");
            }
            // A null end path is stored as given, since only the context path is checked.
            m_endContextPath = endContextPath;
        }

        /// <summary>Performs the actual execution.</summary>
        public override void Execute()
        {
            // These commands wierdly start with a / so that need to be
            // removed. For example: /config or /config/vlan-1.
            var path = m_contextPath.TrimStart('/');

            // These commands also specify space separated paths such as
            // "config interface port 2" instead of "/config/port-2". This
            // method assumes that the caller wants to config the port 2
            // interface so we need to send the normal (albeit less unique)
            // command, that's why we replace slashes.
            if (m_replaceSlash)
            {
                path = path.Replace('/', ' ');
            }
            ExecNoOutput(path, endContext: m_endContextPath);
        }
    }
}
