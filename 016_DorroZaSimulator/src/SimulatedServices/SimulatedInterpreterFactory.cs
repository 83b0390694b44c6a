using System;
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

        public SimulatedInterpreterFactory(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException(nameof(interpreterService));
            }
            m_interpreterService = interpreterService;
        }

        public IInterpreter Create(string deviceModel)
        {
            return new SimulatedInterpreter(m_interpreterService);
        }

        public IInterpreter Create(Flavor flavor)
        {
            return new SimulatedInterpreter(m_interpreterService);
        }
    }

    /// <summary>
    /// Connect only records the host; the commands then run against the device owning that address.
    /// </summary>
    public class SimulatedInterpreter : IInterpreter
    {
        private readonly IInterpreterService m_interpreterService;
        private IDeviceReference m_deviceReference;

        public SimulatedInterpreter(IInterpreterService interpreterService)
        {
            m_interpreterService = interpreterService;
        }

        public string HostAddress { get; private set; }

        public Common.Version OsVersion => null;

        public bool IsConnected => m_deviceReference != null;

        public void Connect(CancellationToken cancellationToken, string hostName, string userName, string password)
        {
            HostAddress = hostName;
            m_deviceReference = DeviceReference.From(ipAddress: IPAddress.Parse(hostName), adminPassword: password);
        }

        public void Disconnect()
        {
            m_deviceReference = null;
        }

        public void Execute(Func<ICommand> commandConstructor, CancellationToken cancellationToken)
        {
            m_interpreterService.Execute(ConnectedDevice(), cancellationToken, commandConstructor);
        }

        public T Execute<T>(Func<ICommand<T>> commandConstructor, CancellationToken cancellationToken)
        {
            return m_interpreterService.Execute(ConnectedDevice(), cancellationToken, commandConstructor);
        }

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
