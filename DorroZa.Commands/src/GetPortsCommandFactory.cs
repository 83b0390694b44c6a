/*
 * Builds GetPortsCommand instances for a given node and cancellation token, handing every command
 * the same scanner, port factories and device reference factory. The constructor stores its
 * dependencies without null checks. A null dependency only surfaces when Create runs, where the
 * GetPortsCommand constructor throws ArgumentNullException.
 */
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands
{
    public class GetPortsCommandFactory : IGetPortsCommandFactory
    {
        private readonly IDeviceScanner m_deviceScanner;
        private readonly IVendorPortFactory m_vendorPortFactory;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IOemPortFactory m_oemPortFactory;
        private readonly IUnknownPortFactory m_unknownPortFactory;

        public GetPortsCommandFactory(IDeviceScanner deviceScanner, IVendorPortFactory vendorPortFactory, IOemPortFactory oemPortFactory,
            IUnknownPortFactory unknownPortFactory, IDeviceReferenceFactory deviceReferenceFactory)
        {
            m_deviceScanner = deviceScanner;
            m_vendorPortFactory = vendorPortFactory;
            m_oemPortFactory = oemPortFactory;
            m_unknownPortFactory = unknownPortFactory;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// Each call returns a new command, so per-run state such as the found ports and
        /// accessibility is never shared between commands.
        /// </summary>
        public ICommand Create(IDeviceNode node, CancellationToken cancellationToken)
        {
            return new GetPortsCommand(node, m_deviceScanner, cancellationToken, m_vendorPortFactory, m_oemPortFactory, m_unknownPortFactory, m_deviceReferenceFactory);
        }
    }
}
