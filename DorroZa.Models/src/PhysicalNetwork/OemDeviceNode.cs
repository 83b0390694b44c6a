/*
 * Extends a known device node with status values: its Csd and packet network sessions, network
 * registration, provider and cell, Rf level, operating mode and self-test. Each value is a plain
 * field behind a property whose setter stores the value and then raises that property's own
 * parameterless change event. These setters have no equality check, so they raise the event on
 * every assignment, even when the value is the same. None of them marks the project dirty.
 * Construction passes everything to KnownDeviceNode unchanged.
 */
using System;
using System.Collections.Generic;

using VendorBranding;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class OemDeviceNode : KnownDeviceNode, IOemDeviceNode
    {
        #region Fields
        /// <summary>
        /// The nullable numbers start as null, and the string fields are also null until they are
        /// first set.
        /// </summary>
        private int? m_csdNetworkTotalSessionTime;
        private int? m_csdNetworkCurrentSessionTime;
        private int? m_csdNetworkSessions;
        private string m_csdNetworkConnectionState;
        private int? m_packetNetworkTotalSessionTime;
        private int? m_packetNetworkCurrentSessionTime;
        private string m_packetNetworkConnectionState;
        private string m_networkCellId;
        private string m_networkCellLocationId;
        private string m_networkProvider;
        private int? m_rfLevel;
        private string m_networkRegistration;
        private string m_operatingMode;
        private string m_selfTest;
        #endregion
        #region Constructors
        /// <summary>
        /// The ports, vendor and attached-object constructors go to KnownDeviceNode. This class
        /// adds no checks of its own, and all of its status fields start empty.
        /// </summary>
        public OemDeviceNode(Guid id, INetwork network, IEnumerable<IOemPort> ports, IEnumerable<Func<INetworkNode, object>> attachedObjectConstructors, IVendor vendor) :
            base(id, network, ports, attachedObjectConstructors, vendor)
        {
        }
        #endregion

        #region Properties

        public event Action SelfTestChanged;

        public string SelfTest
        {
            get { return m_selfTest; }
            set
            {
                // The field is written before the event fires, so a handler that reads SelfTest
                // sees the new value.
                m_selfTest = value;
                SelfTestChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action OperatingModeChanged;

        public string OperatingMode
        {
            get { return m_operatingMode; }
            set
            {
                // Assigning the same mode twice raises OperatingModeChanged twice.
                m_operatingMode = value;
                OperatingModeChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action NetworkRegistrationChanged;

        public string NetworkRegistration
        {
            get { return m_networkRegistration; }
            set
            {
                // The value is stored as free text; nothing is checked or parsed before
                // NetworkRegistrationChanged is raised.
                m_networkRegistration = value;
                NetworkRegistrationChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action RfLevelChanged;

        /// <summary>
        /// Null stands for no level having been set, and assigning null still raises
        /// RfLevelChanged.
        /// </summary>
        public int? RfLevel
        {
            get { return m_rfLevel; }
            set
            {
                m_rfLevel = value;
                RfLevelChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action NetworkProviderChanged;

        public string NetworkProvider
        {
            get { return m_networkProvider; }
            set
            {
                // Any string, including null or empty, is accepted and announced.
                m_networkProvider = value;
                NetworkProviderChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action NetworkCellLocationIdChanged;

        public string NetworkCellLocationId
        {
            get { return m_networkCellLocationId; }
            set
            {
                // Cell identifiers are kept as strings, so they are never converted or validated
                // here. The event carries no arguments, so a handler must read the property to get
                // the new value.
                m_networkCellLocationId = value;
                NetworkCellLocationIdChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action NetworkCellIdChanged;

        public string NetworkCellId
        {
            get { return m_networkCellId; }
            set
            {
                m_networkCellId = value;
                NetworkCellIdChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action PacketNetworkConnectionStateChanged;

        public string PacketNetworkConnectionState
        {
            get { return m_packetNetworkConnectionState; }
            set
            {
                // A string rather than an enum, so any state text passes through unchanged.
                m_packetNetworkConnectionState = value;
                PacketNetworkConnectionStateChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action PacketNetworkCurrentSessionTimeChanged;

        public int? PacketNetworkCurrentSessionTime
        {
            get { return m_packetNetworkCurrentSessionTime; }
            set
            {
                // The current and total session times are independent fields; setting one does not
                // update the other.
                m_packetNetworkCurrentSessionTime = value;
                PacketNetworkCurrentSessionTimeChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action PacketNetworkTotalSessionTimeChanged;

        public int? PacketNetworkTotalSessionTime
        {
            get { return m_packetNetworkTotalSessionTime; }
            set
            {
                m_packetNetworkTotalSessionTime = value;
                PacketNetworkTotalSessionTimeChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action CsdNetworkConnectionStateChanged;

        public string CsdNetworkConnectionState
        {
            get { return m_csdNetworkConnectionState; }
            set
            {
                m_csdNetworkConnectionState = value;
                CsdNetworkConnectionStateChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action CsdNetworkSessionsChanged;

        public int? CsdNetworkSessions
        {
            get { return m_csdNetworkSessions; }
            set
            {
                // A nullable count: null and zero are different values, and each is stored as
                // given.
                m_csdNetworkSessions = value;
                CsdNetworkSessionsChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action CsdNetworkCurrentSessionTimeChanged;

        public int? CsdNetworkCurrentSessionTime
        {
            get { return m_csdNetworkCurrentSessionTime; }
            set
            {
                m_csdNetworkCurrentSessionTime = value;
                CsdNetworkCurrentSessionTimeChanged?.Invoke();
            }
        }

        #endregion

        #region Properties

        public event Action CsdNetworkTotalSessionTimeChanged;

        public int? CsdNetworkTotalSessionTime
        {
            get { return m_csdNetworkTotalSessionTime; }
            set
            {
                m_csdNetworkTotalSessionTime = value;
                CsdNetworkTotalSessionTimeChanged?.Invoke();
            }
        }

        #endregion
        #region Methods
        public override string ToString()
        {
            // Uses the IPAddress inherited from the base node. A null address yields "OEM device:
            // " with nothing after the colon.
            return $"OEM device: {IPAddress}";
        }
        #endregion

    }

    #endregion

}
