/*
 * Checks only each enabled device's M and N port selection. An error message is recorded against
 * the affected port of each failing device, and all devices are checked before failing once with a
 * TopologyException.
 */
using System.Collections.ObjectModel;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public class LaxTopology : BaseTopology
    {
        public LaxTopology(ObservableCollection<IDeviceViewModel> devices, INetwork network) : base(devices, network)
        {
            // The constructor runs Update once so the status reflects the devices passed in.
            Update();
        }

        protected override void UpdateAux()
        {
            // bad gathers failures so that every device gets its messages before the single throw
            // at the end.
            bool bad = false;

            foreach (var node in Devices)
            {
                // Disabled devices are skipped entirely, so they never cause an error.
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

                    // The remaining checks need both ports. A missing port has already been
                    // reported above.
                    if (node.SelectedPortM != null && node.SelectedPortN != null)
                    {
                        // When M and N name the same port, the same message is recorded on both
                        // ports.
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

            // Any number of failures produce a single exception. For example, two devices that
            // each lack an N port still give one GeneralConfigError.
            if (bad) throw new TopologyException(TopologyStatus.GeneralConfigError);
        }
    }
}
