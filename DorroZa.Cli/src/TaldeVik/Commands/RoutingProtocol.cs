/*
 * Flag set of routing protocols, where None is 0 and Ospf combined with Rip gives 3.
 */
using System;

namespace DorroZa.Cli.TaldeVik.Commands
{
    [Flags]
    public enum RoutingProtocol
    {
        None = 0,
        Ospf = 1,
        Rip = 2,
    }
}
