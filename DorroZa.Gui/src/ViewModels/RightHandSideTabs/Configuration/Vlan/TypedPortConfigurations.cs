/*
 * Holds the port configurations of one named port type and offers them grouped by slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public class TypedPortConfigurations
    {
        private readonly IList<PortConfiguration> m_portConfigurations;

        public TypedPortConfigurations( string type, IList<PortConfiguration> portConfigurations )
        {
            if ( type == null )
                throw new ArgumentNullException( "type" );

            if ( portConfigurations == null )
                throw new ArgumentNullException( "portConfigurations" );

            Type = type;
            m_portConfigurations = portConfigurations;
        }

        public string Type { get; }
        public IEnumerable<PortConfiguration> PortConfigurations => m_portConfigurations;

        public IEnumerable<SlottedPortConfigurations> PerSlotPortConfigurations
        {
            get
            {
                // Rebuilt on every read. Slots appear in the order their first port appears, null
                // slot included, and the ports inside each slot are sorted by Number. For example,
                // ports 1/3, 1/1 and 2/1 give slot 1 with [1/1, 1/3] followed by slot 2 with
                // [2/1].
                return m_portConfigurations.GroupBy( pc => pc.Slot )
                    .Select( group => new SlottedPortConfigurations( group.Key, group.OrderBy( pc => pc.Number ) ) );
            }
        }
    }
}
