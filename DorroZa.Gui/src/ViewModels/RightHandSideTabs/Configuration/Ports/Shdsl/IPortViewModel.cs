/*
 * Declares the contract for one SHDSL port's editable settings. Each choice is offered as a list
 * of allowed values plus the selected value, and edits are tracked through IsDirty until
 * CommitChanges is called.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public interface IPortViewModel
    {
        IDeviceViewModel Device { get; }
        SingleTaldeVikPortName PortName { get; }

        IList<Role> AvailableRoles { get; }
        Role Role { get; set; }
        /// <summary>
        /// Handlers receive the port that changed, so one handler can serve every port of a device.
        /// </summary>
        event Action<IPortViewModel> RoleChanged;

        IList<LinkRate> AvailableLinkRates { get; }
        LinkRate LinkRate { get; set; }
        event Action<IPortViewModel> LinkRateChanged;

        IList<GhsThreshold> AvailableGhsThresholds { get; }
        GhsThreshold GhsThreshold { get; set; }

        IList<NoiseMargin> AvailableNoiseMargins { get; }
        NoiseMargin NoiseMargin { get; set; }

        bool Emf { get; set; }
        bool LowJitter { get; set; }

        bool IsCo { get; }

        PortConfiguration Configuration { get; }

        bool IsAutoLinkRate { get; }

        bool IsDirty { get; }
        event Action<IPortViewModel> IsDirtyChanged;

        void CommitChanges();

        bool Enabled { get; set; }

        bool IsLinkUp { get; set; }
    }
}
