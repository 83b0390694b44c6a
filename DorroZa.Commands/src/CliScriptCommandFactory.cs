/*
 * Builds CliScriptCommand instances for a device and a script text. It passes along the script
 * executer and device reference factory it holds, and the constructor rejects a null for either of
 * them.
 */
using System;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Cli;

namespace DorroZa.Commands
{
    public class CliScriptCommandFactory : ICliScriptCommandFactory
    {
        private readonly IScriptExecuter m_scriptExecuter;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public CliScriptCommandFactory(IScriptExecuter scriptExecuter, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (scriptExecuter == null)
            {
                throw new ArgumentNullException(nameof(scriptExecuter));
            }
            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            m_scriptExecuter = scriptExecuter;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// A null device or commands string is not checked here; the CliScriptCommand constructor
        /// throws ArgumentNullException for either.
        /// </summary>
        public ICliScriptCommand Create(IVendorDeviceNode device, string commands)
        {
            return new CliScriptCommand(device, commands, m_scriptExecuter, m_deviceReferenceFactory);
        }
    }
}
