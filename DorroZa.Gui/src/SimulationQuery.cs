using System;
using System.Windows;
using VendorBranding;

namespace DorroZa.Gui
{
    /// <summary>
    /// Asked on entering simulation mode at start-up and on leaving it: a simulated network
    /// stands in for the devices, and what is done to it is lost when simulation mode ends.
    /// </summary>
    public class SimulationQuery : ISimulationQuery
    {
        private readonly IDialogService m_dialogService;
        private readonly IVendor m_vendor;

        public SimulationQuery(IDialogService dialogService, IVendor vendor)
        {
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));

            m_dialogService = dialogService;
            m_vendor = vendor;
        }

        /// <summary>
        /// True when the user goes ahead; No is the default answer.
        /// </summary>
        public bool QuerySimulationMode()
        {
            return m_dialogService.MessageBox(
                       $"{m_vendor.ProductName} runs in simulation mode: a simulated network answers instead of real devices.\r\n" +
                       "Changes made to the simulated devices are lost when simulation mode ends.\r\n\r\n" +
                       "Do you want to continue?",
                       "Simulation mode",
                       MessageBoxButton.YesNo,
                       MessageBoxResult.No,
                       MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
