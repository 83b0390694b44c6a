/*
 * A server entry adds an address, a port and a password to the fields shared by all entries.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    // Defines a RADIUS Server Entity.
    public interface IRadiusServer : IRadiusSettingsEntry
    {
        string Address { get; set; }
        int Port { get; set; }
        string Password { get; set; }
    }
}
