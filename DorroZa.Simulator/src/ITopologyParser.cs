/*
 * Contract for building a Topology either from a file path or from XML text.
 */
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator
{
    public interface ITopologyParser
    {
        Topology Parse(string path);
        Topology ParseXml(string xml);
    }
}
