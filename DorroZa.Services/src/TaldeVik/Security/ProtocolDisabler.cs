using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Services.Cli;

namespace DorroZa.Services.TaldeVik.Security
{
    /// <summary>
    /// Turns off insecure management protocols through the CLI and saves the result to the startup
    /// configuration.
    /// </summary>
    public class ProtocolDisabler : IProtocolDisabler
    {
        private readonly IInterpreterService m_interpreterService;

        public ProtocolDisabler(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException(nameof(interpreterService));
            }

            m_interpreterService = interpreterService;
        }

        /// <summary>
        /// Both web protocols map to the device's web service; FTP has no CLI service of its own and
        /// is left as it is.
        /// </summary>
        public void DisableProtocols(IDeviceReference deviceReference, IEnumerable<InsecureProtocol> insecureProtocols, CancellationToken cancellationToken)
        {
            var services = insecureProtocols.Select(ToService).Where(s => s.HasValue).Select(s => s.Value).Distinct().ToList();
            m_interpreterService.Execute(deviceReference, cancellationToken, () => new TurnOffServices(services));
        }

        private static Service? ToService(InsecureProtocol protocol)
        {
            switch (protocol)
            {
                case InsecureProtocol.Telnet:
                    return Service.Telnet;
                case InsecureProtocol.Snmp:
                    return Service.Snmp;
                case InsecureProtocol.Http:
                case InsecureProtocol.HttpServer:
                    return Service.Http;
                case InsecureProtocol.IpConfig:
                    return Service.IpConfig;
                default:
                    return null;
            }
        }
    }
}
