/*
 * Describes one device in the SHDSL ports tab. It holds addressing and naming text, port view
 * models, a selection flag, a turbo capability flag, a settable Paf choice with three read-only
 * Paf flags, warning messages and a DeviceConfiguration. Edits are tracked through IsDirty,
 * IsDirtyChanged and CommitChanges.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public interface IDeviceViewModel
    {
        string IPAddress { get; }
        string Netmask { get; }
        string Hostname { get; }
        string Location { get; }
        ObservableCollection<IPortViewModel> Ports { get; }
        IVendorDeviceNode OriginalNode { get; }
        bool IsSelected { get; set; }

        bool IsTurboCapable { get; }

        bool Paf { get; set; }
        bool IsPafAvailable { get; }
        bool IsPafUnreliable { get; }
        bool DeviceSupportsPaf { get; }

        IEnumerable<string> WarningMessages { get; }

        DeviceConfiguration Configuration { get; }

        bool IsDirty { get; }

        /// <summary>
        /// The event passes the device itself, so one handler attached to many devices can tell
        /// which device changed.
        /// </summary>
        event Action<IDeviceViewModel> IsDirtyChanged;
        void CommitChanges();
    }
}
