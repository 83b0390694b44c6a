/*
 * Declares the fields shared by RADIUS servers and groups: an unsigned id, a description, the
 * authentication flag with its change event, and Clone.
 */
using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    // Describes a basic RADIUS entity.
    public interface IRadiusSettingsEntry
    {
        uint Id { get; set; }
        string Description { get; set; }
        bool UseForAuthentication { get; set; }

        event Action<IRadiusSettingsEntry, bool, bool> UseForAuthenticationChanged;

        IRadiusSettingsEntry Clone();
    }
}
