/*
 * Contract for taking a connection down and bringing it back up.
 */
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator
{
    public interface ILinkBreakerOrchestrator
    {
        void BreakLink(Connection connection);
        void MendLink(Connection connection);
    }
}
