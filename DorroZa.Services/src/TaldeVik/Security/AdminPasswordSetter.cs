/*
 * Sets a device's administrator password by asking the interpreter service to run a
 * SetAdminPassword command on the given device. The caller's cancellation token is passed through
 * unchanged. The constructor rejects a null interpreter service.
 */
using System;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Services.Cli;

namespace DorroZa.Services.TaldeVik.Security
{
    public class AdminPasswordSetter : IAdminPasswordSetter
    {
        private readonly IInterpreterService m_interpreterService;

        public AdminPasswordSetter(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException(nameof(interpreterService));
            }

            m_interpreterService = interpreterService;
        }

        public void SetPassword(IDeviceReference deviceReference, string password, CancellationToken cancellationToken)
        {
            // The lambda is a factory, so the SetAdminPassword command is built only when the
            // factory is invoked.
            m_interpreterService.Execute(deviceReference, cancellationToken, () => new SetAdminPassword(password));
        }
    }
}
