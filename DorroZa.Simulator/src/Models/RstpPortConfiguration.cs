/*
 * Holds a per-port RSTP setting: whether the port is flagged admin edge.
 */
namespace DorroZa.Simulator.Models
{
    public class RstpPortConfiguration
    {
        public bool AdminEdge { get; set; }
    }
}
