/*
 * Extends a known device node with vendor device status: firmware backup version, Architecture,
 * Platform and Product text, available memory, three Cpu usage readings, chassis temperature,
 * uptime, FRNT mode, a summary alarm and two power states. Each status setter stores and announces
 * a value only when it differs from the current one, using != for the nullable numbers and
 * FrntMode, and Equals for the others. Of these changes, only those to the firmware backup version
 * and the FRNT mode mark the project dirty, because the constructor subscribes MakeDirty to just
 * those two events.
 */
using System;
using System.Collections.Generic;

using DorroZa.Common;

using VendorBranding;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class VendorDeviceNode : KnownDeviceNode, IVendorDeviceNode
    {
        #region Fields
        private DorroZa.Common.Version m_firmwareBackupVersion;
        private int? m_availableMemory;
        private int? m_cpuUsage1;
        private int? m_cpuUsage5;
        private int? m_cpuUsage15;
        private int? m_chassisTemperature;
        private long? m_systemUptime;
        private FrntMode? m_frntMode;
        private AlarmState? m_sumAlarm;
        private PowerState? m_power1;
        private PowerState? m_power2;
        #endregion
        #region Constructors
        public VendorDeviceNode(Guid id, INetwork network, IEnumerable<IVendorPort> ports, IEnumerable<Func<INetworkNode, object>> attachedObjectConstructors, IVendor vendor) :
            base(id, network, ports, attachedObjectConstructors, vendor)
        {
            // Multicast delegates run in subscription order, so MakeDirty runs before any handler
            // added after construction.
            FirmwareBackupVersionChanged += MakeDirty;
            FRNTModeChanged += MakeDirty;
        }
        #endregion

        #region Properties

        public event Action FirmwareBackupVersionChanged;

        public DorroZa.Common.Version FirmwareBackupVersion
        {
            get { return m_firmwareBackupVersion; }
            set
            {
                // Static Equals handles a null current or new version, and setting the same
                // version again does not mark the project dirty.
                if (!Equals(m_firmwareBackupVersion, value))
                {
                    m_firmwareBackupVersion = value;
                    FirmwareBackupVersionChanged?.Invoke();
                }
            }
        }

        #endregion

        /// <summary>
        /// These three have no change event and no dirty marking, so assigning them is silent.
        /// </summary>
        public string Architecture { get; set; }
        public string Platform { get; set; }
        public string Product { get; set; }

        #region Properties

        public event Action AvailableMemoryChanged;

        /// <summary>
        /// The memory and Cpu usage values start as null until a value is set.
        /// </summary>
        public int? AvailableMemory
        {
            get { return m_availableMemory; }
            set
            {
                // Lifted != on int? treats null and a number as different and null as equal to
                // null. For example, going from 5 to null raises the event, but null to null does
                // not.
                if (m_availableMemory != value)
                {
                    m_availableMemory = value;
                    AvailableMemoryChanged?.Invoke();
                }
            }
        }

        #endregion

        #region Properties

        public event Action CpuUsage1Changed;

        public int? CpuUsage1
        {
            get { return m_cpuUsage1; }
            set
            {
                if (m_cpuUsage1 != value)
                {
                    m_cpuUsage1 = value;
                    CpuUsage1Changed?.Invoke();
                }
            }
        }

        #endregion

        #region Properties

        public event Action CpuUsage5Changed;

        public int? CpuUsage5
        {
            get { return m_cpuUsage5; }
            set
            {
                if (m_cpuUsage5 != value)
                {
                    m_cpuUsage5 = value;
                    CpuUsage5Changed?.Invoke();
                }
            }
        }

        #endregion

        #region Properties

        public event Action CpuUsage15Changed;

        public int? CpuUsage15
        {
            get { return m_cpuUsage15; }
            set
            {
                if (m_cpuUsage15 != value)
                {
                    m_cpuUsage15 = value;
                    CpuUsage15Changed?.Invoke();
                }
            }
        }
        #endregion
        #region Properties

        public event Action ChassisTemperatureChanged;

        public int? ChassisTemperature
        {
            get { return m_chassisTemperature; }
            set
            {
                if (m_chassisTemperature != value)
                {
                    m_chassisTemperature = value;
                    ChassisTemperatureChanged?.Invoke();
                }
            }
        }

        #endregion
        public event Action SystemUptimeChanged;

        /// <summary>
        /// A long?, so uptime values beyond the int range are held without overflow.
        /// </summary>
        public long? SystemUptime
        {
            get { return m_systemUptime; }
            set
            {
                if (m_systemUptime != value)
                {
                    m_systemUptime = value;
                    SystemUptimeChanged?.Invoke();
                }
            }
        }

        #region Properties

        public event Action FRNTModeChanged;

        public FrntMode? FRNTMode
        {
            get { return m_frntMode; }
            set
            {
                // A change both raises FRNTModeChanged and, through the constructor's
                // subscription, sets the project dirty.
                if (m_frntMode != value)
                {
                    m_frntMode = value;
                    FRNTModeChanged?.Invoke();
                }
            }
        }

        #endregion

        #region Properties

        public event Action SumAlarmChanged;

        public AlarmState? SumAlarm
        {
            get { return m_sumAlarm; }
            set
            {
                // Equals on the boxed nullable values compares the underlying enum values, so it
                // gives the same result as !=; null against a state counts as a change.
                if (!Equals(m_sumAlarm, value))
                {
                    m_sumAlarm = value;
                    SumAlarmChanged?.Invoke();
                }
            }
        }

        #endregion
        #region Events :
        public event Action Power1Changed;
        #endregion
        #region Properties

        public PowerState? Power1
        {
            get { return m_power1; }
            set
            {
                // Power1 and Power2 are separate fields with separate events, so a change to one
                // never raises the other's event.
                if (!Equals(m_power1, value))
                {
                    m_power1 = value;
                    Power1Changed?.Invoke();
                }
            }
        }

        #endregion

        #region Events :
        public event Action Power2Changed;
        #endregion
        #region Properties

        public PowerState? Power2
        {
            get { return m_power2; }
            set
            {
                if (!Equals(m_power2, value))
                {
                    m_power2 = value;
                    Power2Changed?.Invoke();
                }
            }
        }

        #endregion
        #region Methods
        public override string ToString()
        {
            // Prints "Vendor device: " followed by the inherited IPAddress.
            return $"Vendor device: {IPAddress}";
        }
        #endregion

    }

    #endregion

}
