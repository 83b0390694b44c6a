/*
 * View model for an aggregate connection, a single edge that groups several port-to-port
 * connections between two devices. It forwards the model's Up, PhysicalLayer and port-list changes
 * as property-change notifications. It also builds a description with one line per port
 * connection.
 */
using System.Linq;
using System.Text;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public class AggregatePortConnectionViewModel : ConnectionViewModel, IAggregatePortConnectionViewModel
  {
    public AggregatePortConnectionViewModel(IAggregatePortConnection connection, INetworkNodeViewModel source,
      INetworkNodeViewModel target)
      : base(connection, source, target)
    {
      // Hides the base Model with the narrower aggregate type; both hold the same connection
      // instance.
      Model = connection;

      connection.UpChanged += () => RaisePropertyChanged(() => Up);
      connection.PhysicalLayerChanged += () => RaisePropertyChanged(() => PhysicalLayer);
      // Raised by name string rather than by expression, so the string must match the property
      // below.
      connection.PortConnections.CollectionChanged += (sender, args) => RaisePropertyChanged("HasMoreThanOneConnection");
    }

    public IAggregatePortConnection Model { get; }

    public PhysicalLayer PhysicalLayer
    {
      get { return Model.PhysicalLayer; }
    }

    public bool Up
    {
      get { return Model.Up; }
    }

    public bool HasMoreThanOneConnection
    {
      get { return Model.PortConnections.Count > 1; }
    }

    public bool IsAnyConnectionManuallyAdded
    {
      get { return Model.PortConnections.Any(c => c.SourcePort.IsManuallyAdded || c.TargetPort.IsManuallyAdded); }
    }

    public override string ConnDesc
    {
      get
      {
        var connDescSB = new StringBuilder();
        foreach (var pc in Model.PortConnections)
        {
          if (connDescSB.Length > 0)
            connDescSB.AppendLine();
          connDescSB.AppendFormat("{0} : {1} <=> {2} : {3}", pc.SourcePort.Device.IPAddress,
            FormatPortname(pc.SourcePort), pc.TargetPort.Device.IPAddress, FormatPortname(pc.TargetPort));
        }

        return connDescSB.ToString();
      }
    }

    public static string FormatPortname(IPort port)
    {
      // A manually added port shows a fixed marker instead of its name.
      return port.IsManuallyAdded ? "(man. add.)" : $"{port.Name}";
    }
  }
}
