/*
 * Presents the simulated DorroZa host's interfaces as the machine's local network interfaces.
 * Enumerate maps each host interface to a descriptor holding its name, its single address and its
 * MAC. Start, Stop and Dispose do nothing, DeviceDetectionPeriod is only stored, and ChangeEvent
 * is never raised here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedLocalInterface : ILocalInterface
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedLocalInterface(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }
            m_simulatorApplication = simulatorApplication;
        }

        #region ILocalInterface Members

        public void Dispose()
        {
        }

        public IEnumerable<InterfaceDescriptor> Enumerate()
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // ToList builds the descriptors while the read transaction is held. Returning the
                // deferred query would read the topology after the transaction had ended.
                return m_simulatorApplication.Topology.DorroZaHost.Interfaces.Select(@interface => new InterfaceDescriptor
                {
                    Name = @interface.Name,
                    AdapterDescription = "Simulated network interface",
                    Addresses = new [] { @interface.Address },
                    Mac = @interface.Mac,
                }).ToList();
            }
        }

        public TimeSpan DeviceDetectionPeriod { get; set; }

        public event Action<IList<InterfaceDescriptor>> ChangeEvent;

        public void Start()
        {
        }

        public void Stop()
        {
        }

        #endregion
    }
}
