/*
 * Sets up the dialog that connects two device nodes. The constructor draws both devices and labels
 * them with their IP addresses. It then builds one port list per side: a newly made manual port
 * comes first, followed by the node's free ports sorted by vendor port number. The first port on
 * each side is preselected. The two selected-port properties hold the user's choice, and OK closes
 * the dialog with the result true.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows.Media;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.AddConnection
{
    public class DialogViewModel : DialogViewModelBase, IDialogViewModel
    {
        private ICommand m_okCommand;

        /// <summary>
        /// Both port arrays are filled once in the constructor and never rebuilt, so ports that are
        /// freed or taken while the dialog is open do not appear.
        /// </summary>
        private readonly PortViewModel[] m_sourcePorts;
        private readonly PortViewModel[] m_targetPorts;
        private PortViewModel m_selectedSourcePort;
        private PortViewModel m_selectedTargetPort;

        public DialogViewModel(IDeviceNode source, IDeviceNode target, IGuidProvider guidProvider, IUnknownPortFactory unknownPortFactory, IOemPortFactory oemPortFactory, IDevicePainter devicePainter)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (target == null)
                throw new ArgumentNullException("target");
            if (guidProvider == null)
                throw new ArgumentNullException("guidProvider");
            if (unknownPortFactory == null)
                throw new ArgumentNullException("unknownPortFactory");
            if (oemPortFactory == null)
                throw new ArgumentNullException("oemPortFactory");

            if (devicePainter == null)
                throw new ArgumentNullException("devicePainter");

            // The images and labels are get-only, so they are set here once and keep these values
            // for the life of the dialog.
            SourceDeviceImage = devicePainter.DrawDevice(source);
            TargetDeviceImage = devicePainter.DrawDevice(target);

            SourceDeviceLabel = source.IPAddress.ToString();
            TargetDeviceLabel = target.IPAddress.ToString();

            // The manual port is always first, so First() below never throws. A port is free only
            // if it has neither a port connection nor a host connection.
            m_sourcePorts = MakeUniqueManuallyAddedPort(source, guidProvider, unknownPortFactory, oemPortFactory)
                         .Concat(
                             source.Ports.Where(p => p.PortConnection == null && p.DorroZaConnection == null)
                                 .OrderBy(p => (p as IVendorPort)?.PortNumber)
                                 .Select(p => new PortViewModel(p)))
                         .ToArray();

            // The sort key is null for ports that are not IVendorPort, and LINQ orders null before
            // any number. For example, vendor ports 3 and 1 plus one other port give: other, 1, 3.
            // Ties keep their order in Ports.
            m_targetPorts = MakeUniqueManuallyAddedPort(target, guidProvider, unknownPortFactory, oemPortFactory)
                         .Concat(
                             target.Ports.Where(p => p.PortConnection == null && p.DorroZaConnection == null)
                                 .OrderBy(p => (p as IVendorPort)?.PortNumber)
                                 .Select(p => new PortViewModel(p)))
                         .ToArray();

            // The manual port is preselected on both sides.
            SelectedSourcePort = m_sourcePorts.First();
            SelectedTargetPort = m_targetPorts.First();
        }


        /// <summary>
        /// Same rule as in the host dialog: one port with a fresh GUID id, OEM or unknown type
        /// depending on the node.
        /// </summary>
        public IEnumerable<PortViewModel> MakeUniqueManuallyAddedPort(IDeviceNode networkNode, IGuidProvider guidProvider, IUnknownPortFactory unknownPortFactory, IOemPortFactory oemPortFactory)
        {
            // This is an iterator, so the port and its Guid are created only when the sequence is
            // enumerated. ToArray in the constructor enumerates it once, giving one id per side;
            // enumerating it again would make a new port with a new Guid.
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

        public ImageSource SourceDeviceImage { get; }

        public ImageSource TargetDeviceImage { get; }

        public IEnumerable<PortViewModel> SourcePorts { get => m_sourcePorts; }

        public IEnumerable<PortViewModel> TargetPorts { get => m_targetPorts; }

        public PortViewModel SelectedSourcePort
        {
            set
            {
                // Setting a value equal to the current one raises no PropertyChanged, so a binding
                // that writes the same port back causes no notification loop.
                if (Equals(m_selectedSourcePort, value))
                    return;
                m_selectedSourcePort = value;
                RaisePropertyChanged(() => SelectedSourcePort);
            }
            get { return m_selectedSourcePort; }
        }

        public PortViewModel SelectedTargetPort
        {
            set
            {
                if (Equals(m_selectedTargetPort, value))
                    return;
                m_selectedTargetPort = value;
                RaisePropertyChanged(() => SelectedTargetPort);
            }
            get { return m_selectedTargetPort; }
        }

        public string SourceDeviceLabel { get; }

        public string TargetDeviceLabel { get; }

        /// <summary>
        /// The command is created on first read and cached, so every binding shares one instance.
        /// </summary>
        public ICommand OkCommand { get { return m_okCommand ?? (m_okCommand = new RelayCommand(DoOk)); } }

        private void DoOk()
        {
            // The dialog closes with true on every OK, whatever ports are selected.
            CloseDialogWithResult.Execute(true);
        }
    }
}
