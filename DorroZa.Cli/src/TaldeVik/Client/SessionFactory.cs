/*
 * Builds TaldeVik Session objects from three dependencies, which are checked once here and then
 * held for reuse. Each Create call returns a new Session that shares those dependencies and
 * differs only in whether CLI traffic goes to the log.
 */
using System;
using DorroZa.Cli.Client;
using DorroZa.Cli.Commands;
using log4net;

namespace DorroZa.Cli.TaldeVik.Client
{
    public class SessionFactory : ISessionFactory
    {
        public SessionFactory(DorroZa.Cli.Client.LowLevel.ISessionFactory sessionFactory, IContextFactory contextFactory, ILog log)
        {
            // These checks run once at construction and the fields are readonly, so Create never
            // hands a null dependency to Session.
            if (sessionFactory == null)
            {
                throw new ArgumentNullException("sessionFactory");
            }
            if (contextFactory == null)
            {
                throw new ArgumentNullException("contextFactory");
            }
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            m_sessionFactory = sessionFactory;
            m_contextFactory = contextFactory;
            m_log = log;
        }

        public ISession Create(bool emitCliTrafficToLog)
        {
            return new Session(m_sessionFactory, m_contextFactory, m_log, emitCliTrafficToLog);
        }

        private readonly DorroZa.Cli.Client.LowLevel.ISessionFactory m_sessionFactory;
        private readonly IContextFactory m_contextFactory;
        private readonly ILog m_log;
    }
}
