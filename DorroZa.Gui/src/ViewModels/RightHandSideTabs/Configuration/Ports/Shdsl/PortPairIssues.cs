/*
 * Holds a pair of required ports together with a list of issue messages, which callers can extend
 * through Messages.
 */
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class PortPairIssues
    {
        private readonly List<string> m_messages;
        public PortPairIssues(IPortViewModel port1
            , IPortViewModel port2
            , params string[] initialMessages)
        {
            if (port1 == null) throw new System.ArgumentNullException("port1");
            if (port2 == null) throw new System.ArgumentNullException("port2");

            Port1 = port1;
            Port2 = port2;

            // An explicit null for the params array gives an empty list; otherwise the given
            // strings are copied.
            m_messages = initialMessages != null ? new List<string>(initialMessages) : new List<string>();
        }

        public IPortViewModel Port1
        {
            get;
        }

        public IPortViewModel Port2
        {
            get;
        }

        public IList<string> Messages
        {
            get { return m_messages; }
        }
    }
}
