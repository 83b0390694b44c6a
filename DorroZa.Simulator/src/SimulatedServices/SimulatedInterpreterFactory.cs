/*
 * Both Create overloads ignore their argument and return a new SimulatedInterpreter that shares
 * the factory's interpreter service and simulator application. An interpreter has to be connected
 * before Execute. Connect checks under a read transaction that some simulated device owns the
 * host's IP address. It then keeps a device reference built from that address and the password.
 * Each Execute passes that reference, the token and the command constructor on to the interpreter
 * service.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Models.Extensions;
using DorroZa.Services;
using DorroZa.Services.Cli;

namespace DorroZa.Simulator.SimulatedServices
{
    /// <summary>
    /// Hands out interpreters of every flavour that pass their commands to the simulated
    /// interpreter service, so a command reaches its simulated counterpart (e.g. FactoryReset).
    /// </summary>
    public class SimulatedInterpreterFactory : IInterpreterFactory
    {
        private readonly IInterpreterService m_interpreterService;
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedInterpreterFactory(IInterpreterService interpreterService, ISimulatorApplication simulatorApplication)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException(nameof(interpreterService));
            }
            m_interpreterService = interpreterService;
            m_simulatorApplication = simulatorApplication;
        }

        /// <summary>
        /// The device model is ignored; every model gets the same kind of interpreter.
        /// </summary>
        public IInterpreter Create(string deviceModel)
        {
            return new SimulatedInterpreter(m_interpreterService, m_simulatorApplication);
        }

        public IInterpreter Create(Flavor flavor)
        {
            return new SimulatedInterpreter(m_interpreterService, m_simulatorApplication);
        }
    }

    /// <summary>
    /// Connect refuses an address no simulated device owns and otherwise only records the host; the
    /// commands then run against the device owning that address.
    /// </summary>
    public class SimulatedInterpreter : IInterpreter
    {
        private readonly IInterpreterService m_interpreterService;
        private readonly ISimulatorApplication m_simulatorApplication;
        private IDeviceReference m_deviceReference;

        public SimulatedInterpreter(IInterpreterService interpreterService, ISimulatorApplication simulatorApplication)
        {
            m_interpreterService = interpreterService;
            m_simulatorApplication = simulatorApplication;
        }

        public string HostAddress { get; private set; }

        /// <summary>
        /// Always null; no OS version is simulated.
        /// </summary>
        public Common.Version OsVersion => null;

        /// <summary>
        /// True from a successful Connect until Disconnect or Dispose.
        /// </summary>
        public bool IsConnected => m_deviceReference != null;

        public void Connect(CancellationToken cancellationToken, string hostName, string userName, string password)
        {
            // hostName must be an IP literal; a DNS name makes IPAddress.Parse throw
            // FormatException before any lookup, and userName is never used.
            var ipAddress = IPAddress.Parse(hostName);
            using (m_simulatorApplication.BeginReadTransaction())
            {
                if (!m_simulatorApplication.Topology.Devices.Any(d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, ipAddress))))
                {
                    throw new IOException(string.Format("No device with IP address {0} found.", ipAddress));
                }
            }
            // Set only after the check passes, so a failed Connect leaves HostAddress and the
            // previous connection as they were.
            HostAddress = hostName;
            m_deviceReference = DeviceReference.From(ipAddress: ipAddress, adminPassword: password);
        }

        /// <summary>
        /// Clears only the device reference; HostAddress keeps the last connected host.
        /// </summary>
        public void Disconnect()
        {
            m_deviceReference = null;
        }

        /// <summary>
        /// Throws InvalidOperationException when not connected, before the command constructor is
        /// handed to the service.
        /// </summary>
        public void Execute(Func<ICommand> commandConstructor, CancellationToken cancellationToken)
        {
            m_interpreterService.Execute(ConnectedDevice(), cancellationToken, commandConstructor);
        }

        public T Execute<T>(Func<ICommand<T>> commandConstructor, CancellationToken cancellationToken)
        {
            return m_interpreterService.Execute(ConnectedDevice(), cancellationToken, commandConstructor);
        }

        /// <summary>
        /// Disposing only disconnects, so a disposed interpreter can be connected again.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        private IDeviceReference ConnectedDevice()
        {
            if (m_deviceReference == null)
            {
                throw new InvalidOperationException("The interpreter is not connected.");
            }
            return m_deviceReference;
        }
    }
}
