/*
 * Declares the SNMP tab's view model. It owns the device list and holds community and trap host
 * values, each with a matching enable flag, and it exposes commands to add, remove, clear, fill
 * and apply.
 */
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp
{
    public interface IViewModel
    {
        IList List { get; }

        bool SnmpEnabled { get; }

        int SelectedPanelIndex { get; set; }

        string ReadCommunity { get; set; }
        string WriteCommunity { get; set; }
        string TrapCommunity { get; set; }
        string TrapHost1 { get; set; }
        string TrapHost2 { get; set; }
        string TrapHost3 { get; set; }

        ICommand AddSelected { get; }
        ICommand Remove { get; }
        ICommand Clear { get; }
        ICommand Fill { get; }
        ICommand Apply { get; }

        bool IsReadCommunityEnabled { get; set; }
        bool IsWriteCommunityEnabled { get; set; }
        bool IsTrapCommunityEnabled { get; set; }
        bool IsTrapHost1Enabled { get; set; }
        bool IsTrapHost2Enabled { get; set; }
        bool IsTrapHost3Enabled { get; set; }

        /// <summary>
        /// Settable, unlike the read-only SnmpEnabled above.
        /// </summary>
        bool IsSnmpEnabled { get; set; }
    }
}
