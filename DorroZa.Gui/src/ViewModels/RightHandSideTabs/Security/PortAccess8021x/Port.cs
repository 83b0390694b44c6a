/*
 * Holds one switch port for the 802.1X view: its name, a display text taken from that name's
 * string form, and availability and exclusion flags.
 */
using System.Diagnostics.CodeAnalysis;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public class Port
    {
        public SingleTaldeVikPortName PortName { get; set; }

        public string Description => PortName.ToString();

        public bool IsAvailable { get; set; }

        public bool IsExcluded { get; set; }
    }
}
