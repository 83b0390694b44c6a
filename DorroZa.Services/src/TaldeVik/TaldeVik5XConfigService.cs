/*
 * Reads and replaces the running configuration of a TaldeVik 5.x device through the interpreter
 * service, converting between the interpreter's text and UTF-8 bytes. Both operations run on
 * thread-pool tasks. A replacement is also copied to the startup configuration.
 */
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Services.Config;
using DorroZa.Services.Cli;

namespace DorroZa.Services.TaldeVik
{
    public class TaldeVik5XConfigService : ITaldeVik5XConfigService, DorroZa.Services.Config.IService
    {
        private readonly IInterpreterService m_interpreterService;

        public TaldeVik5XConfigService(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new System.ArgumentNullException(nameof(interpreterService));
            }

            m_interpreterService = interpreterService;
        }

        public Task<byte[]> GetRunningConfigurationAsync(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            // If the token is already cancelled, the task stops before the interpreter is called;
            // otherwise the returned text is encoded as UTF-8 bytes.
            return Task.Run(() => Encoding.UTF8.GetBytes(m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetRunningConfiguration())), cancellationToken);
        }

        public Task SetRunningConfigurationAsync(IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // The bytes are decoded as UTF-8, and invalid sequences become replacement
                // characters rather than being rejected.
                m_interpreterService.Execute(deviceReference, cancellationToken, () => new SetRunningConfiguration(Encoding.UTF8.GetString(configurationFileContents)));
                // Called after the new configuration has been applied and before the copy to
                // startup, so the copy runs only once the apply has returned.
                m_interpreterService.InvalidateInterpreter(deviceReference);
                m_interpreterService.Execute(deviceReference, cancellationToken, () => new CopyRunningToStart());
            }, cancellationToken);
        }
    }
}
