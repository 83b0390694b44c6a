/*
 * TaldeVik session factory: builds a client ISession, given the emitCliTrafficToLog flag.
 */
using DorroZa.Cli.Client;

namespace DorroZa.Cli.TaldeVik.Client
{
    public interface ISessionFactory
    {
        ISession Create(bool emitCliTrafficToLog);
    }
}
