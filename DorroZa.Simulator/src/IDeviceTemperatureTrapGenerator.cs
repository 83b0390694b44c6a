/*
 * Contract for sending low and high temperature traps for a given device interface.
 */
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator
{
    public interface IDeviceTemperatureTrapGenerator
    {
        void SendTemperatureLowTrap(DeviceInterface deviceInterface);
        void SendTemperatureHighTrap(DeviceInterface deviceInterface);
    }
}
