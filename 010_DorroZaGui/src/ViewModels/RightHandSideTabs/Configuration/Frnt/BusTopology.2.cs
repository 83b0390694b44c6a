using System.Collections.ObjectModel;
using DorroZa.Models.PhysicalNetwork;
using VendorBranding;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    /// <summary>
    /// Validator used when horseshoe configuration is allowed. Its rules currently match
    /// LaxTopology.
    /// </summary>
    public class BusTopology : BaseTopology
    {
        public BusTopology(ObservableCollection<IDeviceViewModel> devices, INetwork network,
            IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory) : base(devices, network)
        {
            _vendor = vendor;
            _deviceDescriptionFactory = deviceDescriptionFactory;
            // Runs after the base constructor so the vendor fields are set before the first
            // validation.
            Update();
        }

        private readonly IVendor _vendor;
        private readonly IDeviceDescriptionFactory _deviceDescriptionFactory;

        protected override void UpdateAux()
        {
            // Collects every problem on every enabled device before throwing, so the user sees all
            // messages at once and not only the first. Disabled devices are never checked.
            bool bad = false;

            foreach (var node in Devices)
            {
                if (node.Enabled)
                {
                    if (node.SelectedPortM == null)
                    {
                        SetErrorMessage(node, true, "Please specify an M-port.");
                        bad = true;
                    }
                    if (node.SelectedPortN == null)
                    {
                        SetErrorMessage(node, false, "Please specify an N-port.");
                        bad = true;
                    }
                    if (node.SelectedPortM != null && node.SelectedPortN != null)
                    {
                        // The same text goes in twice, once for each port, so the message appears
                        // twice in the device's error.
                        if (Equals(node.SelectedPortM.PortName, node.SelectedPortN.PortName))
                        {
                            SetErrorMessage(node, true, "Port M and N must be different.");
                            SetErrorMessage(node, false, "Port M and N must be different.");
                            bad = true;
                        }
                        if (node.SelectedPortM.IsAggregated)
                        {
                            SetErrorMessage(node, true, "Port M may not be a part of an aggregate port.");
                            bad = true;
                        }
                        if (node.SelectedPortN.IsAggregated)
                        {
                            SetErrorMessage(node, false, "Port N may not be a part of an aggregate port.");
                            bad = true;
                        }
                    }
                }
            }

            // The throw is the only failure signal. BaseTopology.Update turns it into IsValid =
            // false.
            if (bad) throw new TopologyException(TopologyStatus.GeneralConfigError);
        }
    }
}
