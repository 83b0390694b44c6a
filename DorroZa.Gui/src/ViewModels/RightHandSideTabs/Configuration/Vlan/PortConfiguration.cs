/*
 * View model for one port's mode within one VLAN configuration. It reads type, slot, number and
 * prefix from the port name, builds a display label once at construction, and reports whether the
 * port belongs to an aggregate. Changing Mode raises a property notification and then
 * PortModeChanged with the old and new modes. IsInConflict is a flag set from outside this class.
 */
using System;
using System.Globalization;
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Vlan;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public class PortConfiguration : WeViewModelBase
    {
        private readonly Port m_port;
        /// <summary>
        /// Null when the port is not part of an aggregate, which is what IsAggregated tests.
        /// </summary>
        private readonly Port m_parentPort;
        private PortMode m_mode;
        private bool m_isInConflict;

        public PortConfiguration( Configuration owningConfiguration, Port port, AggregatePort parentPort, PortMode mode )
        {
            if ( owningConfiguration == null )
                throw new ArgumentNullException( "owningConfiguration" );

            if ( port == null )
                throw new ArgumentNullException( "port" );

            OwningConfiguration = owningConfiguration;
            m_mode = mode;
            m_port = port;
            m_parentPort = parentPort;

            // Slot 2 and number 5 give "2/5"; no slot and number 5 give "5". A prefix, when
            // present, is placed in front with no separator.
            string label = PortName.Slot.HasValue ? string.Format( "{0}/{1}", PortName.Slot, PortName.Number ) : PortName.Number.ToString( CultureInfo.InvariantCulture );
            Label = PortName.PortNumberPrefix == null ? label : string.Format( "{0}{1}", PortName.PortNumberPrefix, label );
        }

        public DorroZa.Common.PortType Type => PortName.Type;
        public uint Number => PortName.Number;
        public uint? Slot => PortName.Slot;
        public string Prefix => PortName.PortNumberPrefix;
        public string Label { get; }

        public SingleTaldeVikPortName PortName => m_port.PortName;
        public bool IsAggregated => m_parentPort != null;
        public string ParentPortDescription
        {
            get
            {
                if ( !IsAggregated )
                    return "";

                return string.Format( "Part of aggregate {0}", m_parentPort.PortName );
            }
        }

        public PortMode Mode
        {
            set
            {
                if ( m_mode != value )
                {
                    PortMode oldMode = m_mode;
                    m_mode = value;
                    RaisePropertyChanged( "Mode" );
                    // Fired after the Mode notification with the previous and new mode. It is not
                    // fired when the same mode is set again.
                    PortModeChanged?.Invoke(this, oldMode, value);
                }
            }
            get
            {
                return m_mode;
            }
        }

        public bool IsInConflict
        {
            get => m_isInConflict;
            set
            {
                if ( m_isInConflict == value )
                    return;

                m_isInConflict = value;
                RaisePropertyChanged( "IsInConflict" );
            }
        }

        public Configuration OwningConfiguration { get; }

        public event Action<PortConfiguration, PortMode, PortMode> PortModeChanged;
    }
}
