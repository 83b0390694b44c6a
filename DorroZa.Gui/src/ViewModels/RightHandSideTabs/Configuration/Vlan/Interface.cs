/*
 * Base view model for a VLAN's management interface, holding the enable flag, per-service access
 * flags and a distance edited as text. The text is stored as typed in DistanceAsString, checked
 * against 1 to 255, and copied into the byte Distance only when valid; invalid text sets Distance
 * to 0. The check counts toward HasValidConfiguration only when the owning device's firmware
 * compares at or above 4.14.0. The IDataErrorInfo members supply the message shown for bad text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public abstract class Interface : WeViewModelBase, IDataErrorInfo
    {
        private bool m_isEnabled;
        private string m_distanceAsString;
        /// <summary>
        /// Used only for the firmware check in IsDistanceAvailable.
        /// </summary>
        private readonly Device m_owningDevice;
        private byte m_distance;
        private bool m_isSshEnabled;
        private bool m_isHttpEnabled;
        private bool m_isHttpsEnabled;
        private bool m_isSnmpEnabled;

        protected Interface( Device owningDevice, DorroZa.Services.TaldeVik.Vlan.Interface @interface )
        {
            if ( owningDevice == null )
                throw new ArgumentNullException( "owningDevice" );

            if ( @interface == null )
                throw new ArgumentNullException( "interface" );

            m_owningDevice = owningDevice;

            m_isEnabled = @interface.IsEnabled;
            // A service distance outside 1 to 255, for example 0, leaves the text "0" and Distance
            // 0, and the text is reported invalid.
            m_distanceAsString = @interface.Distance.ToString( CultureInfo.InvariantCulture );
            // These go through the setters, so change notifications are already raised during
            // construction.
            IsSshEnabled = @interface.IsSshEnabled;
            IsHttpEnabled = @interface.IsHttpEnabled;
            IsHttpsEnabled = @interface.IsHttpsEnabled;
            IsSnmpEnabled = @interface.IsSnmpEnabled;

            // Brings Distance in line with the initial text.
            SyncDistance();
        }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                // There is no equality check, so every set, even with the same value, refreshes
                // all properties.
                m_isEnabled = value;
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// A CompareTo result of zero or more against 4.14.0 makes the distance apply.
        /// </summary>
        public bool IsDistanceAvailable => m_owningDevice.NetworkNode.FirmwareVersion.CompareTo( new DorroZa.Common.Version( 4, 14, 0 ) ) >= 0;

        public string DistanceAsString
        {
            get
            {
                return m_distanceAsString;
            }
            set
            {
                // The raw text is kept even when invalid, so the input and its error message stay
                // visible.
                m_distanceAsString = value;
                RaisePropertyChanged( () => DistanceAsString );

                // Don't raise the Distance property changed unless ParseDistance deems that the Distance is okay.
                if ( SyncDistance() )
                    RaisePropertyChanged( () => Distance );
            }
        }

        public byte Distance
        {
            get => m_distance;
            private set
            {
                if ( m_distance == value )
                    return;

                m_distance = value;
                RaisePropertyChanged( "Distance" );
            }
        }

        public bool IsSshEnabled
        {
            get => m_isSshEnabled;
            set
            {
                if ( m_isSshEnabled == value )
                    return;

                m_isSshEnabled = value;
                RaisePropertyChanged( "IsSshEnabled" );
            }
        }

        public bool IsHttpEnabled
        {
            get => m_isHttpEnabled;
            set
            {
                if ( m_isHttpEnabled == value )
                    return;

                m_isHttpEnabled = value;
                RaisePropertyChanged( "IsHttpEnabled" );
            }
        }

        public bool IsHttpsEnabled
        {
            get => m_isHttpsEnabled;
            set
            {
                if ( m_isHttpsEnabled == value )
                    return;

                m_isHttpsEnabled = value;
                RaisePropertyChanged( "IsHttpsEnabled" );
            }
        }

        public bool IsSnmpEnabled
        {
            get => m_isSnmpEnabled;
            set
            {
                if ( m_isSnmpEnabled == value )
                    return;

                m_isSnmpEnabled = value;
                RaisePropertyChanged( "IsSnmpEnabled" );
            }
        }

        public virtual bool HasValidConfiguration
        {
            get
            {
                // While the distance is unavailable, any text, even invalid text, passes.
                if ( IsDistanceAvailable && !ValidateDistance( m_distanceAsString ) )
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Returns whether the text parsed. On failure Distance is reset to 0 rather than keeping
        /// the last valid value: typing "12" and then "abc" leaves Distance at 0.
        /// </summary>
        private bool SyncDistance()
        {
            byte distance;
            if ( ParseDistance( m_distanceAsString, out distance ) )
            {
                Distance = distance;
                return true;
            }
            else
            {
                Distance = 0;
                return false;
            }
        }

        private bool ParseDistance( string distanceString, out byte distance )
        {
            if ( !ValidateDistance( distanceString ) )
            {
                distance = 0;
                return false;
            }
            else
            {
                // ValidateDistance has already confirmed an integer from 1 to 255, so the value
                // fits in a byte.
                distance = Byte.Parse( distanceString );
                return true;
            }
        }

        private bool ValidateDistance( string distanceString )
        {
            int distance;
            // Parsing as int first lets values such as 300 or -5 fail the range check instead of
            // overflowing a byte. Null or non-numeric text fails here.
            if ( !Int32.TryParse( distanceString, out distance ) )
                return false;

            const int minDistance = 1;
            const int maxDistance = 255;

            return distance >= minDistance && distance <= maxDistance;
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Only DistanceAsString has a rule, and every other column reports no error. The indexer
        /// is virtual so subclasses can add rules for their own columns.
        /// </summary>
        public virtual string this[string columnName]
        {
            get {
                switch ( columnName )
                {
                    case "DistanceAsString":
                        if ( !ValidateDistance( m_distanceAsString ) )
                            return "Distance must be a value between 1 and 255";
                        break;
                }

                return null;
            }
        }

        /// <summary>
        /// No object-level error is reported; errors come per property through the indexer.
        /// </summary>
        public string Error => null;

        #endregion
    }
}
