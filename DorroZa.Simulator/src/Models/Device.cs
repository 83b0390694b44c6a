/*
 * Holds the simulated state of one network device: identity, firmware, ports, VLANs and their
 * interfaces, FRNT, RSTP, SNMP, CPU limit, SHDSL and temperature. The constructor requires every
 * reference argument except frnt and defaultGateway, which may be null. Rstp and Shdsl start null,
 * while Snmp, CpuLimit and AggregatePorts start as fresh objects. Interfaces is derived from Vlans
 * on each read rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorroZa.Common;
using Version = DorroZa.Common.Version;

namespace DorroZa.Simulator.Models
{
    public class Device
    {
        /// <summary>
        /// 30 is above LowTempCondition.Falling (25) and below HighTempCondition.Falling (75); 102
        /// is above HighTempCondition.Rising (100), and 23 is below LowTempCondition.Falling (25).
        /// </summary>
        public const int NormalTemperature = 30;
        public const int HighTemperature = 102;
        public const int LowTemperature = 23;

        public Device(string id, string family, string model, string hostname, string location,  Version firmwareVersion, MacAddress baseMac,
            IEnumerable<Port> ports, Frnt frnt, IPAddress defaultGateway, string serialNumber, IList<Vlan> vlans)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (family == null)
                throw new ArgumentNullException(nameof(family));
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            if (hostname == null)
                throw new ArgumentNullException(nameof(hostname));
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            if (firmwareVersion == null)
                throw new ArgumentNullException(nameof(firmwareVersion));
            if (baseMac == null)
                throw new ArgumentNullException(nameof(baseMac));
            if (ports == null)
                throw new ArgumentNullException(nameof(ports));
            if (serialNumber == null) 
                throw new ArgumentNullException(nameof(serialNumber));
            if (vlans == null)
                throw new ArgumentNullException(nameof(vlans));

            Id = id;
            Family = family;
            Model = model;
            Hostname = hostname;
            Location = location;
            FirmwareVersion = firmwareVersion;
            BaseMac = baseMac;
            Frnt = frnt;
            DefaultGateway = defaultGateway;
            SerialNumber = serialNumber;
            // Stored as given, not copied, so VLANs added later to the caller's list also show up
            // here and in Interfaces.
            Vlans = vlans;
            Snmp = new Snmp();
            // Copied into a new list, so later changes to the caller's sequence do not reach
            // Ports.
            Ports = ports.ToList();
            CurrentTemperature = Device.NormalTemperature;
            AdminPassword = "velnotix";

            CpuLimit = new CpuLimit();

            AggregatePorts = new List<AggregatePort>();
        }

        public int CurrentTemperature { get; set; }
        public string Id { get; }
        public string Family { get; }
        public string Model { get; }
        public string Hostname { get; set; }
        public string Location { get; set; }
        public string AdminPassword { get; set; }
        public Version FirmwareVersion { get; set; }
        public MacAddress BaseMac { get; }

        /// <summary>
        /// Re-enumerated on each read and skips VLANs without an Interface; a device with three
        /// VLANs, one of which has an interface, yields one DeviceInterface.
        /// </summary>
        public IEnumerable<DeviceInterface> Interfaces => Vlans.Where(v => v.Interface != null).Select(v => v.Interface);

        public IList<Port> Ports { get; }
        public IList<AggregatePort> AggregatePorts { get; }

        public Frnt Frnt { get; set; }

        public Rstp Rstp { get; set; }

        public IPAddress DefaultGateway { get; set; }

        public string SerialNumber { get; }

        public IList<Vlan> Vlans { get; }

        public Snmp Snmp { get; set; }

        public CpuLimit CpuLimit { get; set; }

        public Threshold HighTempCondition { get; } = new Threshold() { Falling = 75, Rising = 100 };

        public Threshold LowTempCondition { get; } = new Threshold() { Falling = 25, Rising = 50 };

        public ShdslDeviceConfiguration Shdsl { get; set; }
    }
}
