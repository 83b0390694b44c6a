/*
 * Groups the nine configuration sub-tab view models, each of a different namespace's IViewModel:
 * backup, SNMP, FRNT, RSTP, ports, VLAN, CPU, general settings and password.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration
{
    public interface IViewModel
    {
        Backup.IViewModel Backup { get; }
        Snmp.IViewModel Snmp { get; }
        Frnt.IViewModel Frnt { get; }
        Rstp.IViewModel Rstp { get; }
        Ports.IViewModel Ports { get; }
        Vlan.IViewModel Vlan { get; }
        Cpu.IViewModel Cpu { get; }
        GeneralSettings.IViewModel GeneralSettings { get; }
        Password.IViewModel Password { get; }
    }
}
