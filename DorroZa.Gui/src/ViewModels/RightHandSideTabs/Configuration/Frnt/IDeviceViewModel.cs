using System;
using System.Collections.ObjectModel;
using System.Net;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Gui.ViewModels.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    /// <summary>
    /// The FRNT ring settings for one device.
    /// </summary>
    public interface IDeviceViewModel : INodeOwner
    {
        /// <summary>
        /// Raised so the topology can be checked again after a device is switched on or off.
        /// </summary>
        event Action EnabledChanged;

        bool Enabled { get; set; }

        // These are never changed ...
        LldpChassisId LldpChassisId { get; }
        string LldpChassisIdAsMAC { get; }
        IPAddress IPAddress { get; }
        IPAddress Netmask { get; }
        string Hostname { get; }
        string Location { get; }

        // These get extracted from FRNT status and we never try to set them in FRNT configuration, so they don't have to be observable events.
        ObservableCollection<IPortViewModel> AvailablePorts { get; }

        /// <summary>
        /// Raised when the device becomes or stops being the focal point.
        /// </summary>
        event Action FocalPointChanged;
        bool FocalPoint { get; set; }

        // Changing the port will have impacts on other nodes in the view - whichever was connected to this node on port-n will  need to have its selection nullifed.
        event Action SelectedPortMChanged;
        IPortViewModel SelectedPortM { get; set; }

        // Changing the port will have impacts on other nodes in the view - whichever was connected to this node on port-n will  need to have its selection nullifed.
        event Action SelectedPortNChanged;
        IPortViewModel SelectedPortN { get; set; }

        /// <summary>
        /// The ports of this device that can be used for ring coupling.
        /// </summary>
        ObservableCollection<ICouplingViewModel> Couplings { get; }

        /// <summary>
        /// The topology this device is checked against.
        /// </summary>
        ITopology Topology { get; set; }

        bool HasErrorMessage { get; }

        string ErrorMessage { get; }

        /// <summary>
        /// When false, the couplings of this device cannot be edited.
        /// </summary>
        bool SupportsCouplingEditing { get; }
    }
}
