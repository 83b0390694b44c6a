/*
 * Groups the configuration tab's nine sub-view models, from Backup through Password, into one
 * object. Each is supplied through the constructor, checked for null and exposed as a get-only
 * property, so the set stays fixed for the object's life.
 */
using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration
{
    public class ViewModel : IViewModel
    {
        public ViewModel(Backup.IViewModel backup, Snmp.IViewModel snmp, Frnt.IViewModel frnt, Rstp.IViewModel rstp,
            Ports.IViewModel ports, Vlan.IViewModel vlan, Cpu.IViewModel cpu, GeneralSettings.IViewModel generalSettings,
            Password.IViewModel password)
        {
            // The checks run in parameter order before any assignment, so the
            // ArgumentNullException names the first null argument and no partly filled object is
            // produced.
            if (backup == null) throw new ArgumentNullException(nameof(backup));
            if (snmp == null) throw new ArgumentNullException(nameof(snmp));
            if (frnt == null) throw new ArgumentNullException(nameof(frnt));
            if (rstp == null) throw new ArgumentNullException(nameof(rstp));
            if (ports == null) throw new ArgumentNullException(nameof(ports));
            if (vlan == null) throw new ArgumentNullException(nameof(vlan));
            if (cpu == null) throw new ArgumentNullException(nameof(cpu));
            if (generalSettings == null) throw new ArgumentNullException(nameof(generalSettings));
            if (password == null) throw new ArgumentNullException(nameof(password));

            Backup = backup;
            Snmp = snmp;
            Frnt = frnt;
            Rstp = rstp;
            Ports = ports;
            Vlan = vlan;
            Cpu = cpu;
            GeneralSettings = generalSettings;
            Password = password;
        }

        /// <summary>
        /// Each property is assigned once in the constructor and is never null afterwards.
        /// </summary>
        public Backup.IViewModel Backup { get; }
        public Snmp.IViewModel Snmp { get; }
        public Frnt.IViewModel Frnt { get; }
        public Rstp.IViewModel Rstp { get; }
        public Ports.IViewModel Ports { get; }
        public Vlan.IViewModel Vlan { get; }
        public Cpu.IViewModel Cpu { get; }
        public GeneralSettings.IViewModel GeneralSettings { get; }
        public Password.IViewModel Password { get; }
    }
}
