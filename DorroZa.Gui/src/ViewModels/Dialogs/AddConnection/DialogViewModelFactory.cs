/*
 * Creates the add-connection dialog view models and hands each one the GUID provider, port
 * factories and device painter it received at construction. One overload builds a dialog for
 * connecting two device nodes; the other builds a dialog for a single device node.
 */
using System;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.AddConnection
{
    public class DialogViewModelFactory : IDialogViewModelFactory
    {
        private readonly IGuidProvider m_guidProvider;
        private readonly IUnknownPortFactory m_unknownPortFactory;
        private readonly IOemPortFactory m_oemPortFactory;
        private readonly IDevicePainter m_devicePainter;
        /// <summary>
        /// All four dependencies are required, and any null throws before the factory can be used.
        /// </summary>
        public DialogViewModelFactory(IGuidProvider guidProvider, IUnknownPortFactory unknownPortFactory, IOemPortFactory oemPortFactory ,IDevicePainter devicePainter)
        {
            if (guidProvider == null)
                throw new ArgumentNullException("guidProvider");
            if (unknownPortFactory == null)
                throw new ArgumentNullException("unknownPortFactory");
            if (oemPortFactory == null)
                throw new ArgumentNullException("oemPortFactory");
            if (devicePainter == null)
                throw new ArgumentNullException("devicePainter");

            m_guidProvider = guidProvider;
            m_unknownPortFactory = unknownPortFactory;
            m_oemPortFactory = oemPortFactory;
            m_devicePainter = devicePainter;
        }

        /// <summary>
        /// Creates an IDialogViewModel with the provided network nodes.
        /// </summary>
        /// <param name="source">IDeviceNode</param>
        /// <param name="target">IDeviceNode</param>
        /// <returns>IDialogViewModel</returns>
        public IDialogViewModel Create(IDeviceNode source, IDeviceNode target)
        {
            // Each call builds a new dialog view model; nothing is kept between calls.
            return new DialogViewModel(source, target, m_guidProvider, m_unknownPortFactory, m_oemPortFactory, m_devicePainter);
        }

        /// <summary>
        /// Creates an IDorroZaDialogViewModel with the provided network node.
        /// </summary>
        /// <param name="deviceNode">IDeviceNode</param>
        /// <returns>IDorroZaDialogViewModel</returns>
        public IDorroZaDialogViewModel Create(IDeviceNode deviceNode)
        {
            // Each call builds a new single-device dialog. Its port list can start with a freshly
            // made manual port, so each call can draw a new GUID.
            return new DorroZaDialogViewModel(deviceNode, m_guidProvider, m_unknownPortFactory, m_oemPortFactory, m_devicePainter);
        }
    }
}
