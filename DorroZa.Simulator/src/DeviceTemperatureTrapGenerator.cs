/*
 * Sends simulated SNMP temperature traps for a device, as if the device itself raised them,
 * through a shared SimulatedSnmpTrapHost. Each public method builds the same two-varbind payload
 * from the device's current temperature and Id, and they differ only in which enterprise trap OID
 * they send.
 */
using System;
using SnmpSharpNet;
using DorroZa.Common;
using DorroZa.Simulator.Models;
using DorroZa.Simulator.SimulatedServices;

namespace DorroZa.Simulator
{
    public class DeviceTemperatureTrapGenerator : IDeviceTemperatureTrapGenerator
    {
        private static readonly Oid s_lowTempOid = new Oid("1.3.6.1.4.1.16177.2.1.6.1.0.6");

        private static readonly Oid s_highTempOid = new Oid("1.3.6.1.4.1.16177.2.1.6.1.0.5");

        private readonly SimulatedSnmpTrapHost m_simulatedSnmpTrapHost;

        public DeviceTemperatureTrapGenerator(SimulatedSnmpTrapHost snmpTrapHost)
        {
            m_simulatedSnmpTrapHost = snmpTrapHost;
        }

        public void SendTemperatureLowTrap(DeviceInterface deviceInterface)
        {
            // Both varbinds' OIDs are indexed by the device's temperature sensor, entity 1000, under
            // which its temperature is also polled.
            var varBindValues = new VbCollection
            {
                new Vb(new Oid("1.3.6.1.2.1.99.1.1.1.4.1000"), new Integer32(deviceInterface.Device.CurrentTemperature)),
                new Vb(new Oid("1.3.6.1.2.1.47.1.1.1.1.7.1000"), new OctetString(deviceInterface.Device.Id))
            };
            // The timestamp is taken in UTC at send time, and the trap's source is the address of
            // the interface passed in, so for a device with several interfaces the caller chooses
            // which address the trap appears to come from.
            m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, deviceInterface.Address.IpAddress, s_lowTempOid, varBindValues);
        }

        /// <summary>
        /// The payload is identical to SendTemperatureLowTrap and only the trap OID differs, so any
        /// change to the varbinds has to be made in both methods.
        /// </summary>
        public void SendTemperatureHighTrap(DeviceInterface deviceInterface)
        {
            var varBindValues = new VbCollection
            {
                new Vb(new Oid("1.3.6.1.2.1.99.1.1.1.4.1000"), new Integer32(deviceInterface.Device.CurrentTemperature)),
                new Vb(new Oid("1.3.6.1.2.1.47.1.1.1.1.7.1000"), new OctetString(deviceInterface.Device.Id))
            };
            m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, deviceInterface.Address.IpAddress, s_highTempOid, varBindValues);
        }

        private void SendTempLow()
        {
        }
    }
}
