/*
 * Builds import dialogs from fixed dependencies. It takes and null-checks everything
 * DialogViewModel needs except the network, then supplies the network given to each Create call. A
 * null network reaches the DialogViewModel constructor, which throws ArgumentNullException.
 */
using System;
using log4net;
using VendorBranding;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceImport
{
    public class DialogViewModelFactory : IDialogViewModelFactory
    {
        private readonly IDialogService m_dialogService;
        private readonly ILog m_log;
        private readonly ICsvIo m_csvIo;
        private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory;
        private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
        private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory;
        private readonly IVendor m_vendor;

        public DialogViewModelFactory(IDialogService dialogService, ILog log, ICsvIo csvIo, IOemDeviceNodeFactory oemDeviceNodeFactory, IVendorDeviceNodeFactory vendorDeviceNodeFactory, IUnknownDeviceNodeFactory unknownDeviceNodeFactory, IVendor vendor)
        {
            if (dialogService == null) throw new System.ArgumentNullException(nameof(dialogService));
            if (log == null) throw new System.ArgumentNullException(nameof(log));
            if (csvIo == null) throw new System.ArgumentNullException(nameof(csvIo));
            if (oemDeviceNodeFactory == null) throw new System.ArgumentNullException(nameof(oemDeviceNodeFactory));
            if (vendorDeviceNodeFactory == null) throw new System.ArgumentNullException(nameof(vendorDeviceNodeFactory));
            if (unknownDeviceNodeFactory == null) throw new System.ArgumentNullException(nameof(unknownDeviceNodeFactory));
            if (vendor == null) throw new System.ArgumentNullException(nameof(vendor));
            m_dialogService = dialogService;
            m_log = log;
            m_csvIo = csvIo;
            m_oemDeviceNodeFactory = oemDeviceNodeFactory;
            m_vendorDeviceNodeFactory = vendorDeviceNodeFactory;
            m_unknownDeviceNodeFactory = unknownDeviceNodeFactory;
            m_vendor = vendor;
        }

        public IDialogViewModel Create(INetwork network)
        {
            // Each call returns a new dialog with its own rows and columns; only the injected
            // services are shared.
            return new DialogViewModel(m_dialogService, m_log, m_csvIo, network, m_oemDeviceNodeFactory, m_vendorDeviceNodeFactory, m_unknownDeviceNodeFactory, m_vendor);
        }
    }
}
