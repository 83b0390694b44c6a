/*
 * Sets and reads a device's STP settings through the interpreter service, converting between
 * service types and the CLI STP DTOs. SetConfiguration unwraps the configuration into an
 * StpConfiguration for SetStpConfiguration. GetStatus runs GetStpStatus and wraps the result,
 * including the configuration and the list of available ports. The WrapDto overloads are chosen by
 * parameter type and return null for a null status or configuration. UnwrapDto has no such null
 * check.
 */
using System;
using System.Linq;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Services.Cli;

namespace DorroZa.Services.TaldeVik.Stp
{
    public class Service : IService
    {
        private readonly IInterpreterService m_interpreterService;

        public Service(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException("interpreterService");
            }

            m_interpreterService = interpreterService;
        }

        public void SetConfiguration(IDeviceReference deviceReference, Configuration configuration)
        {
            // UnwrapDto runs only when the factory is invoked, so a null configuration throws from
            // within Execute.
            ICommand Command() => new SetStpConfiguration(UnwrapDto(configuration));
            m_interpreterService.Execute(deviceReference, System.Threading.CancellationToken.None, Command);
        }

        public Status GetStatus(IDeviceReference deviceReference)
        {
            ICommand<StpStatus> Command() => new GetStpStatus();
            StpStatus output = m_interpreterService.Execute(deviceReference, System.Threading.CancellationToken.None, Command);
            return WrapDto(output);
        }

        /// <summary>
        /// A null status maps to null. A null AvailablePorts makes Select throw
        /// ArgumentNullException.
        /// </summary>
        private Status WrapDto(StpStatus data)
        {
            if (data == null)
            {
                return null;
            }

            return new Status()
            {
                Configuration = WrapDto(data.Configuration),
                AvailablePorts = data.AvailablePorts.Select(WrapDto).ToList()
            };
        }

        /// <summary>
        /// Aggregate ports recurse through this same method for their component ports, so nested
        /// aggregates of any depth are copied. Every other port keeps only its Name.
        /// </summary>
        private Port WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Port port)
        {
            if (port is DorroZa.Cli.TaldeVik.Commands.Dto.AggregatePort aggregatePort)
            {
                return new AggregatePort()
                {
                    Name = port.Name,
                    IsStatic = aggregatePort.IsStatic,
                    ComponentPorts = aggregatePort.ComponentPorts.Select(WrapDto).ToList()
                };
            }
            else
            {
                return new Port()
                {
                    Name = port.Name
                };
            }
        }

        /// <summary>
        /// Each port becomes a PortConfiguration built from its name, enabled flag and admin-edge
        /// flag, passed in that order.
        /// </summary>
        private Configuration WrapDto(StpConfiguration data)
        {
            if (data == null)
            {
                return null;
            }

            return new Configuration()
            {
                Enabled = data.Enabled,
                BridgePriority = data.BridgePriority,
                Ports = data.Ports.Select(port => new PortConfiguration(port.PortName, port.Enabled, port.AdminEdge)).ToList()
            };
        }

        /// <summary>
        /// Unlike the WrapDto overloads, this does not check for null; a null dto or Ports list
        /// throws. Port fields go to the StpPortConfiguration constructor in the same order WrapDto
        /// uses.
        /// </summary>
        private StpConfiguration UnwrapDto(Configuration dto)
        {
            return new StpConfiguration()
            {
                Enabled = dto.Enabled,
                BridgePriority = dto.BridgePriority,
                Ports = dto.Ports.Select(port => new StpPortConfiguration(port.PortName, port.Enabled, port.AdminEdge)).ToList()
            };
        }
    }
}
