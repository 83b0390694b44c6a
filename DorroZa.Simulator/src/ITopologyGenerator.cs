/*
 * Contract for producing a complete Topology on demand, taking no arguments.
 */
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator
{
    public interface ITopologyGenerator
    {
        Topology Generate();
    }
}
