/*
 * Abstract base for a VLAN's interface, holding the enabled and SSH, HTTP, HTTPS, SNMP and Telnet
 * flags plus a Distance shared by both subclasses.
 */
using System;

namespace DorroZa.Services.TaldeVik.Vlan
{
	public abstract class Interface
	{
		/// <summary>
		/// New interfaces start enabled with Distance 16; every service flag starts false.
		/// </summary>
		protected Interface()
		{
			Distance = 16;
			IsEnabled = true;
		}

		public Boolean IsEnabled { get; set; }
		public Boolean IsSshEnabled { get; set; }
		public Boolean IsHttpEnabled { get; set; }
		public Boolean IsHttpsEnabled { get; set; }
		public Boolean IsSnmpEnabled { get; set; }
		public Boolean IsTelnetEnabled { get; set; }
		public Byte Distance { get; set; }
	}
}
