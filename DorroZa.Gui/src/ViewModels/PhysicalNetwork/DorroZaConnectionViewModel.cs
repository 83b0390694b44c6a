using DorroZa.Common;
using DorroZa.Diagnostics;
using GraphX.Controls;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    /// <summary>
    /// An edge for an IDorroZaConnection, shown as the target device's IP address and its
    /// formatted device port.
    /// </summary>
    public class DorroZaConnectionViewModel : ConnectionViewModel, IDorroZaConnectionViewModel
    {
        public DorroZaConnectionViewModel(IDorroZaConnection connection, INetworkNodeViewModel source, INetworkNodeViewModel target): base(connection, source, target)
        {
            this.Model = connection;
        }

        public IDorroZaConnection Model { get; }

        public PhysicalLayer PhysicalLayer => Model.PhysicalLayer;
        /// <summary>
        /// Reuses the port formatting of aggregate port connections so both edge kinds label ports
        /// the same way.
        /// </summary>
        public override string ConnDesc => $"{Model.Target.IPAddress} : {AggregatePortConnectionViewModel.FormatPortname(Model.DevicePort)}";
    }
}
