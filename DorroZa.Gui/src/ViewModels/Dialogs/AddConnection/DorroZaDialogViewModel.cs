/*
 * Backs the dialog that picks which port of a device node takes the host connection. The
 * constructor draws the device and host images, labels the dialog with the node's IP address, and
 * finds the port already used by a connection that targets this node. It then lists the free
 * ports, ordered by vendor port number. A manually made port leads the list when the node was
 * added by hand or has no vendor ports, and has no such connection yet. SelectedPort starts on the
 * connected port, or else on the first entry. OkCommand closes the dialog with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.Windows.Media;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.AddConnection
{
    public class DorroZaDialogViewModel : DialogViewModelBase, IDorroZaDialogViewModel
    {
        private ICommand m_okCommand;

        private readonly PortViewModel[] m_ports;
        private PortViewModel m_selectedPort;

        public DorroZaDialogViewModel(IDeviceNode deviceNode, IGuidProvider guidProvider, IUnknownPortFactory unknownPortFactory, IOemPortFactory oemPortFactory, IDevicePainter devicePainter)
        {
            if (deviceNode == null)
                throw new ArgumentNullException("deviceNode");
            if (guidProvider == null)
                throw new ArgumentNullException("guidProvider");
            if (unknownPortFactory == null)
                throw new ArgumentNullException("unknownPortFactory");
            if (oemPortFactory == null)
                throw new ArgumentNullException("oemPortFactory");
            if (devicePainter == null)
                throw new ArgumentNullException("devicePainter");

            DeviceImage = devicePainter.DrawDevice(deviceNode);
            DorroZaImage = devicePainter.HostDevice;

            DeviceLabel = deviceNode.IPAddress.ToString();

            // Looks for a host-type connection whose target is this node; its DevicePort is the
            // port in use, or null when there is no such connection.
            IPort currentlyConnectedDevicePort = deviceNode.Connections.OfType<IDorroZaConnection>().Where(c => c.Target == deviceNode).Select(c => c.DevicePort).FirstOrDefault();

            if ((deviceNode.IsManuallyAdded || !deviceNode.Ports.OfType<IVendorPort>().Any()) && currentlyConnectedDevicePort == null)
                m_ports = MakeUniqueManuallyAddedPort(deviceNode, guidProvider, unknownPortFactory, oemPortFactory)
                         .Concat(
                             deviceNode.Ports.Where(p => p.PortConnection == null)
                                 .OrderBy(p => (p as IVendorPort)?.PortNumber)
                                 .Select(p => new PortViewModel(p)))
                         .ToArray();
            else
            {
                // Only ports without a connection are listed. Ports that are not vendor ports get
                // a null key, which OrderBy places ahead of the numbered ones.
                m_ports = deviceNode.Ports.Where(p => p.PortConnection == null)
                                .OrderBy(p => (p as IVendorPort)?.PortNumber)
                                .Select(p => new PortViewModel(p))
                                .ToArray();
            }
            

            // Falls back to the first port when the connected one is not in the list; an empty
            // list makes First throw InvalidOperationException.
            SelectedPort = m_ports.FirstOrDefault(p => p.Model == currentlyConnectedDevicePort) ?? m_ports.First();
        }

        /// <summary>
        /// Yields exactly one port. An OEM node gets it from the OEM factory, and any other node
        /// gets it from the unknown-port factory. Its LLDP identifier is locally assigned from a
        /// new GUID, so each enumeration gives a distinct identifier. As an iterator, it runs only
        /// when enumerated, here by the constructor's ToArray.
        /// </summary>
        public IEnumerable<PortViewModel> MakeUniqueManuallyAddedPort(IDeviceNode networkNode, IGuidProvider guidProvider, IUnknownPortFactory unknownPortFactory, IOemPortFactory oemPortFactory)
        {
            if (networkNode is OemDeviceNode)
                yield return
                    new PortViewModel(oemPortFactory.Create(null, PortType.Ethernet,
                        LldpPortId.LocallyAssigned($"{guidProvider.NewGuid()}"), 0, true,
                        PhysicalLayer.Unknown, 0));
            else
                yield return
                    new PortViewModel(unknownPortFactory.Create(null, PortType.Ethernet,
                    LldpPortId.LocallyAssigned($"{guidProvider.NewGuid()}"), 0, true,
                    PhysicalLayer.Unknown, 0));
        }

        public ImageSource DeviceImage { get; }

        public ImageSource DorroZaImage { get; }

        public IEnumerable<PortViewModel> Ports { get => m_ports; }

        public PortViewModel SelectedPort
        {
            set
            {
                if (Equals(m_selectedPort, value))
                    return;
                m_selectedPort = value;
                RaisePropertyChanged(() => SelectedPort);
            }
            get { return m_selectedPort; }
        }

        public string DeviceLabel { get; }

        public ICommand OkCommand
        {
            // The command is created on first access and reused afterwards.
            get { return m_okCommand ?? (m_okCommand = new RelayCommand(DoOk)); }
        }

        private void DoOk()
        {
            // Closes the dialog through the base class command, with true as the result.
            CloseDialogWithResult.Execute(true);
        }
    }
}
