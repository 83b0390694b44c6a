/*
 * Declares a device's RADIUS settings: one observable list holding both kinds of entry, with
 * Servers and ServerGroups as typed views, an editing type selector and input fields for a new
 * server or group. It also provides commands to add and remove each kind, plus HasSettings and
 * Clone.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public interface IRadiusSettings
    {
        ObservableCollection<IRadiusSettingsEntry> SettingsEntries { get; set; }

        IEnumerable<IRadiusServer> Servers { get; }
        IEnumerable<IRadiusServerGroup> ServerGroups { get; }

        // List View Set-Up.

        IList<RadiusSettingsEditingType> AvailableEditingTypes { get; }
        RadiusSettingsEditingType SelectedEditingType { get; set; }

        bool NewEntityIsServer { get; }
        bool NewEntityIsServerGroup { get; }

        string NewServerGroupDescription { get; set; }
        /// <summary>
        /// Group members are entered as a single string.
        /// </summary>
        string NewServerGroupMembers { get; set; }

        string NewServerDescription { get; set; }
        string NewServerAddress { get; set; }
        int NewServerPort { get; set; }
        string NewServerPassword { get; set; }

        ICommand AddServerGroup { get; }
        ICommand AddServer { get; }
        ICommand RemoveServerGroup { get; }
        ICommand RemoveServer { get; }

        bool HasSettings { get; }

        IRadiusSettings Clone();
    }
}
