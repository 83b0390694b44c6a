using System;
using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    //This class represents a Connection in a physical network
    public class DorroZaConnection : Connection, IDorroZaConnection
    {
        public DorroZaConnection(IDorroZaNode source, IDeviceNode target, IPort targetDevicePort) : base(source, target)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (targetDevicePort == null)
            {
                throw new ArgumentNullException("targetDevicePort");
            }
            DevicePort = targetDevicePort;
        }

        /// <summary>
        /// Hides the base property to give the narrower type; the cast can only fail if base.Source
        /// was set to something other than the IDorroZaNode passed in.
        /// </summary>
        public new IDorroZaNode Source
        {
            get { return (IDorroZaNode)base.Source; }
        }

        public new IDeviceNode Target
        {
            get { return (IDeviceNode)base.Target; }
        }

        /// <summary>
        /// The physical layer is read from the target device's port, so every connection reports
        /// the layer of its target end.
        /// </summary>
        public PhysicalLayer PhysicalLayer => DevicePort.PhysicalLayer;

        public IPort DevicePort { get; }
    }
}
