/*
 * Wraps one of two entry kinds, server or server group, with the display text "Server" or "Server
 * group" used when choosing what a new RADIUS entry will be.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public class RadiusSettingsEditingType
    {
        public enum ValueCode
        {
            Server,

            ServerGroup,
        }

        public RadiusSettingsEditingType(ValueCode value)
        {
            Value = value;
        }

        public ValueCode Value { get; }

        public string Description => Value == ValueCode.Server ? "Server" : "Server group";
    }
}
