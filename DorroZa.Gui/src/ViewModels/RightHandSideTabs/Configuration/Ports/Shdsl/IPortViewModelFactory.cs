/*
 * Builds a port view model for one named port of a device from its current configuration and link
 * state.
 */
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public interface IPortViewModelFactory
    {
        IPortViewModel Create(IDeviceViewModel device, SingleTaldeVikPortName portName, PortConfiguration portConfiguration, bool isLinkUp);
    }
}
