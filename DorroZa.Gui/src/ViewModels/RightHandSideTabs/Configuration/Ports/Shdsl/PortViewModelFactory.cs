/*
 * Creates a PortViewModel from the device, port name, read configuration and link state, passing
 * them through unchanged so the constructor's null checks apply.
 */
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class PortViewModelFactory : IPortViewModelFactory
    {
        public IPortViewModel Create(IDeviceViewModel device, SingleTaldeVikPortName portName, DorroZa.Services.TaldeVik.Shdsl.PortConfiguration portConfiguration, bool isLinkUp)
        {
            return new PortViewModel(device, portName, portConfiguration, isLinkUp);
        }
    }
}
