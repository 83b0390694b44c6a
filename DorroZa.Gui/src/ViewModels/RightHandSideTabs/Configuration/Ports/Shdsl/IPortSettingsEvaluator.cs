/*
 * Evaluates a set of SHDSL device view models together and yields issues for each port pair.
 */
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public interface IPortSettingsEvaluator
    {
        IEnumerable<PortPairIssues> Evaluate(IEnumerable<IDeviceViewModel> devices);
    }
}
