/*
 * Holds the router authentication chosen for the RIP settings.
 */
namespace DorroZa.Simulator.Models
{
    public class RipSettings
    {
        public RouterAuthentication RouterAuthentication { get; set; }
    }
}
