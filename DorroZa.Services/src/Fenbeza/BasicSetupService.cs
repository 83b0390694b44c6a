/*
 * Runs as a thread-pool task that first asks the device which interface holds its current address
 * and mask, then submits one interpreter batch of four commands against that interface index. If
 * no interface matches, the work stops before any change is sent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli.Fenbeza.Commands;
using DorroZa.Services.Cli;

namespace DorroZa.Services.Fenbeza
{
    /// <summary>
    /// Applies hostname, default gateway and address to a Fenbeza device in one interpreter batch,
    /// keyed by the interface that currently holds the device's known address.
    /// </summary>
    public class BasicSetupService : IBasicSetupService
    {
        private readonly IInterpreterService m_interpreterService;

        public BasicSetupService(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException(nameof(interpreterService));
            }
            
            m_interpreterService = interpreterService;
        }

        public Task Set(
            IDeviceReference device, 
            Common.CidrAddress newAddress, 
            string hostname, 
            string location, 
            System.Net.IPAddress defaultGateway,
            CancellationToken cancellationToken)
        {
            // The token keeps the task from starting if it is already cancelled, and it is also
            // passed into each Execute call.
            return Task.Run(
                () =>
                {
                    // Built from the reference's address and netmask, which must match what the
                    // device reports for the lookup to succeed.
                    var currentAddress = new Common.CidrAddress(device.IpAddress, device.Netmask);

                    var index = m_interpreterService.Execute<int>(device, cancellationToken, () => new GetInterfaceIndexForAddress(currentAddress));

                    // A negative index means no interface matched; the exception faults the
                    // returned task and nothing is changed.
                    if (index < 0)
                    {
                        throw new InvalidOperationException($"Device does not have an interface with address {currentAddress}");
                    }

                    // RevertChanges comes first in the batch, and the new address is set last as
                    // the only command given true.
                    m_interpreterService.Execute(
                        device,
                        cancellationToken,
                        () => new RevertChanges(),
                        () => new SetHostname(hostname ?? "", false),
                        () => new SetDefaultGateway(defaultGateway ?? System.Net.IPAddress.Parse("0.0.0.0"), false),
                        () => new SetIpAddress(index, newAddress, true));
                },
                cancellationToken);
        }
    }
}
