/*
 * Declares MAC filter scan results: the scanned devices, an emptiness check, reliability and LLDP
 * flags, and Merge, Optimize and Clear.
 */
using System.Collections.ObjectModel;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IScanResults
    {
        ObservableCollection<IDevice> Devices { get; }
        bool IsEmpty { get; }

        bool AreResultsReliable { get; set; }
        bool IsLldpEnabledOnAllDevices { get; }

        void Merge(IScanResults scanResults);
        void Optimize();
        void Clear();
    }
}
