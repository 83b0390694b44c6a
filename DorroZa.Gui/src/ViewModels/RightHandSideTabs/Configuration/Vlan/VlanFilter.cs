/*
 * Describes a VLAN filter choice whose label is the VLAN number, or "All VLANs" when no number is
 * set.
 */
using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public class VlanFilter
    {
        public String Label
        {
            get
            {
                if (Filter != null)
                    return Filter.ToString();
                else
                    return "All VLANs";
            }
        }
        public uint? Filter { get; set; }
    }
}
