/*
 * Pairs a VLAN priority value with its display text: priorities 0 and 7 carry lowest and highest
 * markers, and the disabled value shows as a word.
 */
using System;
using VendorBranding;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public class VlanPriorityDescriptor
    {
        public VlanPriorityDescriptor(VlanPriority priority) {
            Value = priority;
        }
        
        /// <summary>
        /// Fixed at construction; Description is recomputed from it on every read.
        /// </summary>
        public VlanPriority Value { get; }

        public String Description
        {
            get {
                switch (Value)
                {
                    case VlanPriority.Disabled:
                        return "Disabled";
                    case VlanPriority.Lowest0:
                        return "0 (Lowest)";
                    case VlanPriority.Prio1:
                        return "1";
                    case VlanPriority.Prio2:
                        return "2";
                    case VlanPriority.Prio3:
                        return "3";
                    case VlanPriority.Prio4:
                        return "4";
                    case VlanPriority.Prio5:
                        return "5";
                    case VlanPriority.Prio6:
                        return "6";
                    case VlanPriority.Highest7:
                        return "7 (Highest)";
                    // Values outside the listed members, which an enum can hold since it accepts
                    // any underlying number, get a placeholder text instead of throwing.
                    default:
                        return "<unknown priority value>";
                }
            }
        }
    }
}
