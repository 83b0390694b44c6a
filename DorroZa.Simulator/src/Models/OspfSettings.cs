/*
 * Holds the router authentication chosen for the OSPF settings.
 */
namespace DorroZa.Simulator.Models
{
    public class OspfSettings
    {
        public RouterAuthentication RouterAuthentication { get; set; }
    }
}
