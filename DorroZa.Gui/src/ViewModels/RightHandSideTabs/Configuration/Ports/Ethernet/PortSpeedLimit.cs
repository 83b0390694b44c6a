/*
 * Empty base type that the bit-rate, frame-rate and no-limit classes derive from.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet {
    public abstract class PortSpeedLimit {
    }
}
