/*
 * Reads and writes a device's SNMP settings through the interpreter service, which runs
 * GetSnmpConfiguration or SetSnmpConfiguration on the device. WrapDto and UnwrapDto copy the same
 * six properties one for one between the service Configuration and the CLI SnmpConfiguration. Both
 * map null to null. Neither public operation takes a cancellation token; both pass
 * CancellationToken.None.
 */
using System;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Services.Cli;

namespace DorroZa.Services.TaldeVik.Snmp
{
    public class SnmpService : ISnmpService
    {
        private readonly IInterpreterService m_interpreterService;

        public SnmpService(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException("interpreterService");
            }

            m_interpreterService = interpreterService;
        }

        /// <summary>
        /// Sets the configuration of SNMP in the specified device.
        /// </summary>
        /// <param name="deviceReference">The target device.</param>
        /// <param name="configuration">The SNMP configuration to set.</param>
        public void SetConfiguration(IDeviceReference deviceReference, Configuration configuration)
        {
            // UnwrapDto runs only when the factory is invoked. A null configuration gives the
            // command a null DTO instead of throwing here.
            ICommand Command() => new SetSnmpConfiguration(UnwrapDto(configuration));
            m_interpreterService.Execute(deviceReference, System.Threading.CancellationToken.None, Command);
        }

        /// <summary>
        /// Gets the current configuration of SNMP in the specified device.
        /// </summary>
        /// <param name="deviceReference">The target device.</param>
        /// <returns>The SNMP configuration of the device.</returns>
        public Configuration GetConfiguration(IDeviceReference deviceReference)
        {
            ICommand<SnmpConfiguration> Command() => new GetSnmpConfiguration();
            // When the command output is null, WrapDto returns null, so callers must handle a null
            // configuration.
            SnmpConfiguration output = m_interpreterService.Execute(deviceReference, System.Threading.CancellationToken.None, Command);
            return WrapDto(output);
        }

        /// <summary>
        /// Fields are assigned, not cloned, so the IPAddress trap hosts are the same objects as in
        /// the DTO.
        /// </summary>
        public Configuration WrapDto(SnmpConfiguration data)
        {
            if (data == null)
            {
                return null;
            }

            return new Configuration()
            {
                ReadOnlyCommunity = data.ReadOnlyCommunity,
                ReadWriteCommunity = data.ReadWriteCommunity,
                TrapCommunity = data.TrapCommunity,
                TrapHost1 = data.TrapHost1,
                TrapHost2 = data.TrapHost2,
                TrapHost3 = data.TrapHost3
            };
        }

        /// <summary>
        /// Reverse of WrapDto, with the same null handling and the same shared references.
        /// </summary>
        public SnmpConfiguration UnwrapDto(Configuration dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new SnmpConfiguration()
            {
                ReadOnlyCommunity = dto.ReadOnlyCommunity,
                ReadWriteCommunity = dto.ReadWriteCommunity,
                TrapCommunity = dto.TrapCommunity,
                TrapHost1 = dto.TrapHost1,
                TrapHost2 = dto.TrapHost2,
                TrapHost3 = dto.TrapHost3
            };
        }
    }
}
