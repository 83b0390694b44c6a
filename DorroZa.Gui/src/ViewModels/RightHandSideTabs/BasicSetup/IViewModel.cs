/*
 * Describes the basic setup tab: a sortable device list, address and naming text fields, an
 * increment step, and add, remove, fill and apply commands.
 */
using System.Windows.Input;
using DorroZa.Gui.ViewModels.Common;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.BasicSetup
{
    public interface IViewModel
    {
        ISortableDeviceListViewModel List { get; }

        /// <summary>
        /// Unsigned, so a negative step cannot be stored.
        /// </summary>
        uint IncrementStep { get; set; }
        string Gateway { get; set; }
        string Hostname { get; set; }
        string Location { get; set; }
        string IpStart { get; set; }
        string Netmask { get; set; }

        ICommand AddSelected { get; }
        ICommand RemoveAll { get; }

        ICommand Fill { get; }
        ICommand FillAll { get; }

        ICommand Apply { get; }
    }
}
