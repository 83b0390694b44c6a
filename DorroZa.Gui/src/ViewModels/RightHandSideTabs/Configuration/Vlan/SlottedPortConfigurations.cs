/*
 * Holds the port configurations of one slot, with a null slot for ports that have none. The
 * sequence is kept exactly as given, so a lazy query passed in is re-run on every enumeration.
 */
using System;
using System.Collections.Generic;
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public class SlottedPortConfigurations
    {
        public SlottedPortConfigurations( uint? slot, IEnumerable<PortConfiguration> portConfigurations )
        {
            if ( portConfigurations == null )
                throw new ArgumentNullException( "portConfigurations" );

            Slot = slot;
            PortConfigurations = portConfigurations;
        }

        public uint? Slot { get; }
        public IEnumerable<PortConfiguration> PortConfigurations { get; }
    }
}
